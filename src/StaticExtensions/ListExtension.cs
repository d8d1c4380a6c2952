/*
 * Adds ForEach to any sequence, invoking the action on each item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace PaintCraft.StaticExtensions
{
    public static class ListExtension
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action.Invoke(item);
            }
        }

    }
}
