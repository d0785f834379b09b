// Stand-in for Java.Util of Mono.Android: Locale, Arrays.ToString (as Java prints a byte[]) and ArrayList.
using System.Collections.Generic;
using System.Linq;

namespace Java.Util
{
    public class Locale
    {
        /// <summary>
        /// Java's Locale.ENGLISH carries the language "en"; this one holds no language at all.
        /// </summary>
        public static readonly Locale English = new Locale();
    }

    public static class Arrays
    {
        public static string ToString(byte[] a) => a == null ? "null" : "[" + string.Join(", ", a.Select(b => (sbyte)b)) + "]";
    }

    public class ArrayList : List<object>
    {
    }
}
