// Stand-in for Java.Lang of Mono.Android: Object, JavaSystem, Math, String.Format (the forms the logger uses),
// StringBuilder and the Java exceptions the project throws.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public class Object
    {
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static class Math
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);
    }

    public static class String
    {
        // Java's Formatter for %[flags][width](c|d|s|x); %x on a negative byte, short or int prints its two's complement
        public static string Format(Java.Util.Locale locale, string format, params object[] args)
        {
            // Ignores the locale and formats in invariant culture, where Java uses the locale;
            // conversions outside c, d, s, x and % stay in the text unreplaced.
            int next = 0;
            return Regex.Replace(format, "%(-?0?)(\\d*)([cdsx%])", m =>
            {
                string conv = m.Groups[3].Value;
                if (conv == "%")
                    return "%";
                // Too few arguments throw IndexOutOfRangeException, not Java's
                // MissingFormatArgumentException; null prints empty here, "null" in Java.
                object arg = args[next++];
                string text = conv switch
                {
                    "x" => arg switch
                    {
                        sbyte b => ((byte)b).ToString("x"),
                        short s => ((ushort)s).ToString("x"),
                        int i => ((uint)i).ToString("x"),
                        long l => ((ulong)l).ToString("x"),
                        _ => Convert.ToUInt64(arg).ToString("x")
                    },
                    _ => Convert.ToString(arg, CultureInfo.InvariantCulture)
                };
                int width = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 0;
                string flags = m.Groups[1].Value;
                if (flags.Contains('-'))
                    return text.PadRight(width);
                return text.PadLeft(width, flags.Contains('0') ? '0' : ' ');
            });
        }
    }

    public class StringBuilder
    {
        private readonly System.Text.StringBuilder _sb;

        public StringBuilder(string s) { _sb = new System.Text.StringBuilder(s); }

        public StringBuilder Append(object o) { _sb.Append(o); return this; }

        public override string ToString() => _sb.ToString();
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message) { }
    }

    public class ArrayIndexOutOfBoundsException : RuntimeException
    {
        public ArrayIndexOutOfBoundsException(string message) : base(message) { }
    }
}
