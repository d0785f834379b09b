/*
 * Filters, splits and prints log messages and byte-array dumps through Android's log under a
 * per-instance tag. Each Logger fixes its threshold at construction from the static Conf settings,
 * and each public level method hands off to PrintLn or PrintArr, which drop anything below that
 * threshold. GetArrayText turns byte ranges into hex rows, optionally with a character row under
 * each. LongLog then optionally forwards the whole text to the shared static pipe and writes it to
 * the log in chunks of at most MAX_MESSAGE_LENGTH characters.
 */
using System;
using Android.Util;
using Java.Lang;
using Java.Util;

namespace AndroidLogger
{
    /// <summary>
    /// Global settings read by every Logger; changes to the level settings only affect loggers
    /// constructed afterwards, because the constructor copies the result into a readonly field.
    /// </summary>
    internal class Conf
    {
        /// <summary>
        /// Lowest priority any logger may print; at its default of LEVEL_OFF every logger is
        /// silenced unless ENABLE_ALL_TAGS is off and this is lowered first.
        /// </summary>
        public static int LOG_MIN_LVL = Levels.LEVEL_OFF;
        /// <summary>
        /// When true, each logger ignores its own requested level and takes LOG_MIN_LVL directly.
        /// </summary>
        public static bool ENABLE_ALL_TAGS = false;
        /// <summary>
        /// Gates forwarding to Logger.LoggerPipe; the pipe sees only messages that already passed
        /// the level check.
        /// </summary>
        public static bool PIPE_LOG_TO_UI = false;
        public static int DEFAULT_ARRAY_ROW_SIZE = 25;
        /// <summary>
        /// Chunk size in characters used by LongLog; for example, a 9000-character message becomes
        /// three writes of 4000, 4000 and 1000.
        /// </summary>
        public static int MAX_MESSAGE_LENGTH = 4000;
        /// <summary>
        /// Locale passed to every Java String.Format call in the hex and character dumps.
        /// </summary>
        public static Locale locale = Locale.English;
    }

    public class Levels
    {
        public const int LEVEL_VERBOSE = (int)Android.Util.LogPriority.Verbose;
        public const int LEVEL_DEBUG = (int)Android.Util.LogPriority.Debug;
        public const int LEVEL_INFO = (int)Android.Util.LogPriority.Info;
        public const int LEVEL_WARN = (int)Android.Util.LogPriority.Warn;
        public const int LEVEL_ERROR = (int)Android.Util.LogPriority.Error;
        public const int LEVEL_ASSERT = (int)Android.Util.LogPriority.Assert;
        /// <summary>
        /// One above Assert, so a logger at this level fails every priority &lt; _lvl check and
        /// prints nothing.
        /// </summary>
        public const int LEVEL_OFF = (int)Android.Util.LogPriority.Assert + 1;
    }

    /// <summary>
    /// Receives each printed message whole, before it is chunked, with its priority and tag.
    /// </summary>
    public interface ILoggerPipe
    {
        void OnLog(LogPriority level, string tag, string msg);
    }

    public class Logger
    {
        /// <summary>
        /// Static, so one pipe is shared by every Logger instance.
        /// </summary>
        public static ILoggerPipe LoggerPipe { get; set; }

        private readonly string _tag;

        public string Tag => _tag;

        private readonly int _lvl;

        /// <summary>
        /// A null tag throws; the resulting _lvl is the minimum priority this instance will print.
        /// </summary>
        public Logger(string tag, int level)
        {
            _tag = tag ?? throw new NullPointerException("Logger tag cannot be null!");
            if (Conf.ENABLE_ALL_TAGS)
            {
                // The global minimum replaces the requested level, even when the caller passed
                // something out of range.
                _lvl = Conf.LOG_MIN_LVL;
            }
            else if (level > Levels.LEVEL_OFF || level < Levels.LEVEL_VERBOSE)
            {
                // Any level outside Verbose to Off disables this logger rather than clamping.
                _lvl = Levels.LEVEL_OFF;
            }
            else
            {
                // The stricter of the two wins: with LOG_MIN_LVL at Debug and level at Verbose,
                // _lvl becomes Debug and V calls are dropped.
                _lvl = Java.Lang.Math.Max(Conf.LOG_MIN_LVL, level);
            }
        }

        /// <summary>
        /// Each IsEnabled property applies the same test as PrintLn, so callers can skip building
        /// expensive messages.
        /// </summary>
        public bool IsEnabledV => _lvl <= Levels.LEVEL_VERBOSE;

        public bool IsEnabledD => _lvl <= Levels.LEVEL_DEBUG;

        public bool IsEnabledI => _lvl <= Levels.LEVEL_INFO;

        public bool IsEnabledW => _lvl <= Levels.LEVEL_WARN;

        public bool IsEnabledE => _lvl <= Levels.LEVEL_ERROR;

        public bool IsEnabledA => _lvl <= Levels.LEVEL_ASSERT;

        public void V(string msg)
        {
            PrintLn(Levels.LEVEL_VERBOSE, msg);
        }

        public void VArr(string msg, byte[] arr, int offset, int size)
        {
            PrintArr(Levels.LEVEL_VERBOSE, msg, arr, offset, size, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        /// <summary>
        /// These overloads map a null array to size 0 so the dump still prints the message followed
        /// by " (NULL)".
        /// </summary>
        public void VArr(string msg, byte[] arr)
        {
            PrintArr(Levels.LEVEL_VERBOSE, msg, arr, 0, arr == null ? 0 : arr.Length, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void VArr(string msg, byte[] arr, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_VERBOSE, msg, arr, 0, arr == null ? 0 : arr.Length, ascii, rowSize);
        }

        public void VArr(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_VERBOSE, msg, arr, offset, size, ascii, rowSize);
        }

        public void D(string msg)
        {
            PrintLn(Levels.LEVEL_DEBUG, msg);
        }

        public void DArr(string msg, byte[] arr, int offset, int size)
        {
            PrintArr(Levels.LEVEL_DEBUG, msg, arr, offset, size, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void DArr(string msg, byte[] arr)
        {
            PrintArr(Levels.LEVEL_DEBUG, msg, arr, 0, arr == null ? 0 : arr.Length, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void DArr(string msg, byte[] arr, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_DEBUG, msg, arr, 0, arr == null ? 0 : arr.Length, ascii, rowSize);
        }

        public void DArr(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_DEBUG, msg, arr, offset, size, ascii, rowSize);
        }

        public void I(string msg)
        {
            PrintLn(Levels.LEVEL_INFO, msg);
        }

        public void IArr(string msg, byte[] arr, int offset, int size)
        {
            PrintArr(Levels.LEVEL_INFO, msg, arr, offset, size, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void IArr(string msg, byte[] arr)
        {
            PrintArr(Levels.LEVEL_INFO, msg, arr, 0, arr == null ? 0 : arr.Length, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void IArr(string msg, byte[] arr, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_INFO, msg, arr, 0, arr == null ? 0 : arr.Length, ascii, rowSize);
        }

        public void IArr(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_INFO, msg, arr, offset, size, ascii, rowSize);
        }

        public void W(string msg)
        {
            PrintLn(Levels.LEVEL_WARN, msg);
        }

        public void WArr(string msg, byte[] arr, int offset, int size)
        {
            PrintArr(Levels.LEVEL_WARN, msg, arr, offset, size, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void WArr(string msg, byte[] arr)
        {
            PrintArr(Levels.LEVEL_WARN, msg, arr, 0, arr == null ? 0 : arr.Length, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void WArr(string msg, byte[] arr, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_WARN, msg, arr, 0, arr == null ? 0 : arr.Length, ascii, rowSize);
        }

        public void WArr(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_WARN, msg, arr, offset, size, ascii, rowSize);
        }

        public void E(string msg)
        {
            PrintLn(Levels.LEVEL_ERROR, msg);
        }

        public void EArr(string msg, byte[] arr, int offset, int size)
        {
            PrintArr(Levels.LEVEL_ERROR, msg, arr, offset, size, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void EArr(string msg, byte[] arr)
        {
            PrintArr(Levels.LEVEL_ERROR, msg, arr, 0, arr == null ? 0 : arr.Length, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void EArr(string msg, byte[] arr, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_ERROR, msg, arr, 0, arr == null ? 0 : arr.Length, ascii, rowSize);
        }

        public void EArr(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_ERROR, msg, arr, offset, size, ascii, rowSize);
        }

        public void Wtf(string msg)
        {
            PrintLn(Levels.LEVEL_ASSERT, msg);
        }

        public void WtfArr(string msg, byte[] arr, int offset, int size)
        {
            PrintArr(Levels.LEVEL_ASSERT, msg, arr, offset, size, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void WtfArr(string msg, byte[] arr)
        {
            PrintArr(Levels.LEVEL_ASSERT, msg, arr, 0, arr == null ? 0 : arr.Length, true, Conf.DEFAULT_ARRAY_ROW_SIZE);
        }

        public void WtfArr(string msg, byte[] arr, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_ASSERT, msg, arr, 0, arr == null ? 0 : arr.Length, ascii, rowSize);
        }

        public void WtfArr(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            PrintArr(Levels.LEVEL_ASSERT, msg, arr, offset, size, ascii, rowSize);
        }

        /// <summary>
        /// The pipe receives msg before the length check, so it also sees empty messages; a null
        /// msg reaches the pipe and then throws at msg.Length.
        /// </summary>
        private void LongLog(LogPriority priority, string msg)
        {
            if(Conf.PIPE_LOG_TO_UI)
                LoggerPipe?.OnLog(priority, _tag, msg);
            
            int maxLength = Conf.MAX_MESSAGE_LENGTH;
            int length = msg.Length;

            if (length < 1)
                return;

            // Runs (length - 1) / maxLength + 1 times: length 4000 gives one pass, 4001 gives two,
            // with the last chunk trimmed to what remains.
            for (int i = 0; i <= (length - 1) / maxLength; i++)
            {
                int offset = i * maxLength;
                int chunkLength = length - offset;

                if (chunkLength < 0)
                    chunkLength += maxLength;
                else if (chunkLength > maxLength)
                    chunkLength = maxLength;

                Log.WriteLine(priority, _tag, msg.Substring(offset, chunkLength));
            }
        }

        private void PrintLn(int priority, string msg)
        {
            // Lower numbers are more verbose, so a priority below the threshold is dropped before
            // any work is done.
            if (priority < _lvl)
                return;

            LongLog((LogPriority)priority, msg);
        }

        /// <summary>
        /// The level check comes before GetArrayText so disabled dumps cost no formatting.
        /// </summary>
        private void PrintArr(int priority, string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            if (priority < _lvl)
                return;

            LongLog((LogPriority)priority, GetArrayText(msg, arr, offset, size, ascii, rowSize));
        }

        private string GetArrayText(string msg, byte[] arr, int offset, int size, bool ascii, int rowSize)
        {
            StringBuilder builder = new StringBuilder(msg);

            if (arr == null)
            {
                builder.Append(" (NULL)");
            }
            else
            {
                // Throws for a negative offset or a range running past the array end.
                if (offset + size > arr.Length || offset < 0)
                    throw new ArrayIndexOutOfBoundsException("Logger array index out of bounds (len = " + arr.Length + ", offset = " + offset + ", size = " + size);

                int end = offset + size;

                // Header names the byte count and index range: offset 2 with size 4 gives " 4
                // bytes (2-5)", while size 1 at offset 7 gives " 1 bytes (7)".
                builder.Append(" ").Append(size).Append(" bytes (");

                if (size <= 1)
                    builder.Append(offset).Append(")");
                else
                    builder.Append(offset).Append("-").Append(end - 1).Append(")");

                // An empty range yields only the header, since the row loop below would never
                // reach its end condition otherwise.
                if (size == 0)
                    return builder.ToString();

                int start = offset;
                // Emits rows of up to rowSize bytes until start reaches end: 60 bytes with rowSize
                // 25 produce rows of 25, 25 and 10.
                do
                {
                    builder.Append("\n");
                    int remain = end - start;
                    int length;
                    if (remain >= rowSize)
                        length = rowSize;
                    else
                        length = remain;

                    int to = start + length;
                    AppendHex(builder, arr, start, to);

                    // The character row goes on its own line directly beneath the hex row covering
                    // the same bytes.
                    if (ascii)
                    {
                        //append new line again
                        builder.Append("\n");
                        //print string as ascii
                        AppendAscii(builder, arr, start, to);
                    }

                    start += length;
                } while (start != end);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes one three-character cell per byte so each character sits under its two-digit hex
        /// cell.
        /// </summary>
        private void AppendAscii(StringBuilder builder, byte[] arr, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                byte b = arr[i];

                // Printable ASCII 32 to 126 is shown as itself; carriage return and line feed get
                // labels, and every other value, including 128 and above, becomes a dot.
                if (b >= 32 && b < 127)
                    builder.Append(Java.Lang.String.Format(Conf.locale, "  %c", (char)b));
                else if (b == 13)
                    builder.Append(" CR");
                else if (b == 10)
                    builder.Append(" LF");
                else
                    builder.Append("  .");
            }
        }

        /// <summary>
        /// Each byte is appended as a space plus a zero-padded hex value, formatted with
        /// Conf.locale.
        /// </summary>
        private void AppendHex(StringBuilder builder, byte[] arr, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                sbyte b = (sbyte)arr[i];
                builder.Append(Java.Lang.String.Format(Conf.locale, " %02x", b));
            }
        }
    }
}
