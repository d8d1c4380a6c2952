/*
 * Turns a comma-separated frame list into an ordered list of integers. Single numbers are kept,
 * "a-b" ranges expand to every number from a to b, and blank entries become int.MinValue markers.
 * TryParse screens out empty input and fails whenever Parse rejects an entry, so one bad entry
 * discards the whole line.
 */
using System.Collections.Generic;
using System.Linq;

namespace PaintCraft.Source.Screens.Paint.Documents.Animation
{
    class AnimationLine
    {
        /// <summary>
        /// Returns false with a null result for null or empty text without calling Parse; otherwise
        /// success means Parse produced a line.
        /// </summary>
        public static bool TryParse(string value, out AnimationLine a)
        {
            if (string.IsNullOrEmpty(value))
            {
                a = null;
                return false;
            }
            a = Parse(value);
            return a != null;
        }

        public static AnimationLine Parse(string value)
        {
            List<int> frames = new List<int>();
            var items = value.Split(',');
            foreach (var item in items)
            {
                // Any entry containing a dash is read as a range, so it must split into exactly
                // two numbers or the whole parse returns null.
                if (item.Contains("-"))
                {
                    var range = item.Split('-');
                    if (range.Count() == 2)
                    {
                        if (int.TryParse(range[0].Trim(), out int start))
                        {
                            // The end must exceed the start: "3-6" adds 3, 4, 5 and 6, while "3-3"
                            // or "6-3" makes the whole parse return null.
                            if (int.TryParse(range[1].Trim(), out int end) && end > start)
                            {
                                for (int j = 0; j <= end - start; j++)
                                {
                                    frames.Add(start + j);
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // An empty slot keeps its position: "1,,3" yields 1, int.MinValue, 3.
                    if (string.IsNullOrEmpty(item.Trim()))
                    {
                        frames.Add(int.MinValue);
                    }
                    else if (int.TryParse(item.Trim(), out int result))
                    {
                        frames.Add(result);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return new AnimationLine()
            {
                Frames = frames
            };
        }

        public List<int> Frames { get; private set; } = new List<int>();
    }
}
