/*
 * Text helpers for counting lines and for formatting labelled values into one log line.
 */
using System;
using System.Linq;
using System.Text;

namespace Race_Hub_Scripts.Utils
{
    public static class StringUtil
    {
        public static int CountLines(this string text)
        {
            var count = 0;
    
            if (string.IsNullOrEmpty(text))
            {
                return count;
            }
    
            // Counts '\n' characters from the drop in length after removing them, so "\r\n" counts
            // once. For example, "a\nb" has 1 newline plus 1 for the unterminated last line,
            // giving 2, while "a\n" gives 1.
            count = text.Length - text.Replace("\n", string.Empty).Length;
    
            // If there is any content but not newline at the end, it is also counted.
            if (text[^1] != '\n')
            {
                count++;
            }
    
            return count;
        }

        public static string GetLogString(params (object, string)[] objects)
        {
            var log = new StringBuilder();

            for (int i = 0; i < objects.Length; i++)
            {
                var item = objects[i];
                // Each tuple is written as label then value, with " | " between tuples, so (5,
                // "x") and (true, "y") give "x: 5 | y: True".
                log.Append($"{item.Item2}: {item.Item1}");
                if (i < objects.Length - 1)
                {
                    log.Append(" | ");
                }
            }

            return log.ToString();
        }
    }
}
