/*
 * Tests the logger by pointing Log.Writer at a string writer for one call, with the global minimum
 * lowered to verbose so only the logger's own level filters. Afterwards Capture sets the minimum
 * to off and the UI pipe off, and puts the saved writer back, even when the call throws. The tests
 * cover level filtering, hex dumps of byte arrays, splitting of long lines and forwarding to a UI
 * pipe.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Util;
using AndroidLogger;
using Xunit;

namespace EvbeDor.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Keeps only the last message given to OnLog, as level, tag and text, so a test can check
        /// what reaches the UI.
        /// </summary>
        private class Pipe : ILoggerPipe
        {
            public string Last;
            public void OnLog(LogPriority level, string tag, string msg) => Last = level + " " + tag + " " + msg;
        }

        private static string Capture(System.Action<Logger> log, int level = Levels.LEVEL_INFO)
        {
            var writer = new StringWriter();
            var saved = Log.Writer;
            Conf.LOG_MIN_LVL = Levels.LEVEL_VERBOSE;
            try
            {
                Log.Writer = writer;
                log(new Logger("T", level));
            }
            finally
            {
                Conf.LOG_MIN_LVL = Levels.LEVEL_OFF;
                Conf.PIPE_LOG_TO_UI = false;
                Log.Writer = saved;
            }
            return writer.ToString();
        }

        [Fact]
        public void Logs_lines_and_byte_arrays_at_or_above_its_level()
        {
            var output = Capture(l =>
            {
                l.D("hidden");
                l.I("shown");
                // With true and 2, each row holds two bytes and is followed by a line of their
                // characters, in which 0xFF shows as a dot and 0x0A as LF.
                l.WArr("arr", new byte[] { 0x41, 0xFF, 0x0A }, true, 2);
                l.EArr("part", new byte[] { 1, 2, 3, 4 }, 1, 2, false, 25);
            });

            Assert.DoesNotContain("hidden", output);
            Assert.Contains(" I/T: shown\n", output.Replace("\r", ""));
            Assert.Contains(" W/T: arr 3 bytes (0-2)\n 41 ff\n  A  .\n 0a\n LF\n", output.Replace("\r", ""));
            Assert.Contains(" E/T: part 2 bytes (1-2)\n 02 03\n", output.Replace("\r", ""));
            // Offset 1 plus length 2 runs past the end of a two-byte array; the finally in Capture
            // still resets the settings after the throw.
            Assert.Throws<Java.Lang.ArrayIndexOutOfBoundsException>(() => Capture(l => l.IArr("bad", new byte[2], 1, 2)));
        }

        [Fact]
        public void Long_messages_are_split_and_piped_whole_to_the_ui()
        {
            var pipe = new Pipe();
            // LoggerPipe is static and stays set after this test.
            Logger.LoggerPipe = pipe;
            var output = Capture(l =>
            {
                Conf.PIPE_LOG_TO_UI = true;
                l.I(new string('x', 9000));
            });

            // 9000 characters are expected as three lines of at most 4000 each, while the pipe
            // gets them in one piece.
            Assert.Equal(new[] { 4000, 4000, 1000 }, Regex.Matches(output, "I/T: (x+)").Select(m => m.Groups[1].Length));
            Assert.Equal("Info T " + new string('x', 9000), pipe.Last);
        }

        [Fact]
        public void Levels_outside_the_range_and_global_minimum_turn_a_logger_off()
        {
            Assert.Equal("", Capture(l => l.Wtf("x"), Levels.LEVEL_OFF + 1));
            // Made outside Capture, where the global minimum isn't lowered, so the logger is
            // expected to be disabled despite its verbose level.
            Assert.False(new Logger("T", Levels.LEVEL_VERBOSE).IsEnabledA);
        }
    }
}
