/*
 * Looks up services registered here by type and falls back to Xamarin's DependencyService for
 * anything not registered.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PaintCraft.Services {
    public static class ServiceProvider {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public static T GetService<T>() where T : class {
            if(Services.TryGetValue(typeof(T), out var service) == false) return DependencyService.Get<T>();
            return (T)service;
        }

        public static void Register<T>(T instance) {
            var t = typeof(T);
            // The first registration for a type wins and later ones are ignored; the key is the
            // generic argument, not the instance's runtime type.
            if(Services.ContainsKey(t)) return;
            Services.Add(t, instance);
        }
    }
}
