/*
 * Drives the app through AndroidHost from its launcher activity and checks what the screens show.
 * Start gives each run a new data directory, so stored files and databases do not carry over
 * between tests. StartAndRead then taps a sensor JSON fixture as if a tag had been read.
 * Screen3Tests reuses both helpers. The tests cover screen 1 values, starting and stopping
 * logging, the graph, taps while in the background, and a lost tag.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using EvbeDor_fragments;
using ObsaTix;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using Stubs;
using Xunit;

namespace EvbeDor.Tests
{
    // The app as the host stand-in runs it, from the MainLauncher activity on.
    public class ScreenTests
    {
        public static AndroidHost Start()
        {
            // Context.DataRoot is static. A new GUID folder under the temp path keeps each started
            // app apart from earlier runs.
            Context.DataRoot = Path.Combine(Path.GetTempPath(), "evbedor-tests", Guid.NewGuid().ToString("N"));
            var host = new AndroidHost(typeof(MainActivity).Assembly);
            // Waiting lets the launcher activity finish its startup work before tests look up
            // views.
            host.Wait();
            return host;
        }

        public static AndroidHost StartAndRead(string sensor)
        {
            var host = Start();
            // Fixtures sit in a sensors folder beside the test assembly and are named by sensor
            // plus ".json".
            host.Tap(Path.Combine(AppContext.BaseDirectory, "sensors", sensor + ".json"));
            host.Wait();
            return host;
        }

        private static string Text(AndroidHost host, string id) => host.Find<TextView>(id).Text;

        [Fact]
        public void Screen_1_shows_the_read_tag()
        {
            var host = Start();
            Assert.Equal(ViewStates.Visible, host.Find<TextView>("message").Visibility);

            host.Tap(Path.Combine(AppContext.BaseDirectory, "sensors", "temperature_1734.json"));
            host.Wait();

            // Index 49 is the last of the 50 readings that vMemory reports below.
            var last = EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[49];
            Assert.Equal(ViewStates.Gone, host.Find<TextView>("message").Visibility);
            Assert.Equal("E0040150A1B2C3D4", Text(host, "sensName"));
            // The text is the temperature with "C ", then the UTC time in the culture's short "g"
            // date and time pattern.
            Assert.Equal(host.Sensor.Temperatures[49] + "C " + DateTimeOffset.FromUnixTimeSeconds(last.Timestamp).UtcDateTime.ToString("g"), Text(host, "vLastResult"));
            Assert.StartsWith(host.Sensor.Temperatures[0] + "C ", Text(host, "vfirstResult"));
            Assert.Equal("Logging 60sec interval", Text(host, "vStatus"));
            Assert.Equal("50 readings", Text(host, "vMemory"));
            Assert.Equal("Connected", Text(host, "NFCText"));
            Assert.Contains("imageEvbeDor ImageView image evbedor_1_3_green", host.Show());
        }

        [Fact]
        public void Start_and_stop_logging_from_screen_1_reconfigure_the_tag()
        {
            var host = StartAndRead("temperature_1625");

            host.Click("startLogging");
            // startLogging opens a list dialog. Choosing item 2 sets a 30 second interval and
            // restarts the log, so only one reading remains.
            Assert.Equal("Reset 30s", AlertDialog.Showing.Items[2]);
            host.Choose(2);
            host.Wait();

            Assert.Equal(30, host.Sensor.Interval);
            Assert.Equal("Logging 30sec interval", Text(host, "vStatus"));
            Assert.Equal("1 readings", Text(host, "vMemory"));
            Assert.Contains("toast \"Logging every 30 s\"", host.Show());

            host.Click("stopLogging");
            host.Wait();
            Assert.False(host.Sensor.Logging);
            Assert.Equal("NOT measuring", Text(host, "vStatus"));
            // The stop button becomes Invisible, not Gone, so it keeps its place in the layout.
            Assert.Equal(ViewStates.Invisible, host.Find<Button>("stopLogging").Visibility);
        }

        [Fact]
        public void Screen_2_plots_the_temperatures_over_time()
        {
            var host = StartAndRead("temperature_1734");

            host.Menu("navigation_graph");

            var model = host.Find<PlotView>("plotViewId").Model;
            var series = Assert.IsType<AreaSeries>(Assert.Single(model.Series));
            // Temperatures are plotted on the X values. The series holds one more point than the
            // 50 readings.
            Assert.Equal(host.Sensor.Temperatures, series.Points.Take(50).Select(p => (float)p.X));
            Assert.Equal(51, series.Points.Count);
        }

        [Fact]
        public void Humidity_logger_shows_humidity_on_screen_1_and_as_a_second_series()
        {
            var host = StartAndRead("humidity_1734");

            Assert.StartsWith(host.Sensor.Temperatures[19] + "C " + host.Sensor.Humidity[19] + "% ", Text(host, "vLastResult"));
            host.Menu("navigation_graph");
            var humidity = (LineSeries)host.Find<PlotView>("plotViewId").Model.Series[1];
            Assert.Equal(host.Sensor.Humidity, humidity.Points.Select(p => (float)p.X));
            // The humidity series is tied to the axis keyed "YAxis", so it plots against a
            // separate axis from the temperatures.
            Assert.Equal("YAxis", humidity.XAxisKey);
        }

        [Fact]
        public void Tap_with_the_app_in_the_background_goes_through_the_auto_start_activity()
        {
            var host = Start();
            // Home sends the app to the background. The next tap then goes through the auto-start
            // activity, which brings MainActivity back on top.
            host.Home();
            Assert.True(host.InBackground);

            host.Tap(Path.Combine(AppContext.BaseDirectory, "sensors", "temperature_1625.json"));
            host.Wait();

            Assert.False(host.InBackground);
            Assert.IsType<MainActivity>(host.Top);
            Assert.Equal("E0040150A1B20625", Text(host, "sensName"));
            Assert.Equal("12 readings", Text(host, "vMemory"));
        }

        [Fact]
        public void Lost_tag_shows_as_disconnected()
        {
            var host = StartAndRead("temperature_1734");

            // Remove takes the tag away, and the app clears the static Global.tagConnected flag.
            host.Remove();
            host.Wait();

            Assert.Equal("Disconnected", Text(host, "NFCText"));
            Assert.Contains("imageEvbeDor ImageView image evbedor_1_3_grey", host.Show());
            Assert.False(Global.tagConnected);
        }
    }
}
