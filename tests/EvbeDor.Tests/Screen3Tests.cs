/*
 * Checks the portal screen and the share-by-email flow against a SensorPortal on a free loopback
 * port. xUnit builds a new instance for each test, so each test gets its own portal, and Dispose
 * stops it afterwards. Global.portalUrl is static app state: the constructor sets it before any
 * screen starts, so every portal call made by the app reaches this test's portal. The tests start
 * the app through ScreenTests.StartAndRead. Each host.Wait lets the app finish its queued work
 * before the screen is checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Content;
using Android.Widget;
using EvbeDor_fragments;
using ObsaTix;
using Stubs;
using Xunit;

namespace EvbeDor.Tests
{
    // Screen 3 as the host stand-in runs it, with the portal replacement on this machine.
    public class Screen3Tests : IDisposable
    {
        private readonly SensorPortal _portal;

        public Screen3Tests()
        {
            // Binding port 0 makes the OS choose an unused port. Stopping the listener frees that
            // port so SensorPortal can bind the same number.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _portal = new SensorPortal(port);
            Global.portalUrl = _portal.Url;
        }

        /// <summary>
        /// Disposing here stops the portal after every test, including the tests that never reach
        /// it.
        /// </summary>
        public void Dispose() => _portal.Dispose();

        private static string Text(AndroidHost host, string id) => host.Find<TextView>(id).Text;

        [Fact]
        public void Register_then_upload_and_the_next_check_fills_the_fields()
        {
            var host = ScreenTests.StartAndRead("temperature_1734");
            host.Menu("navigation_portal");
            host.Wait();
            Assert.Equal("Register Sensor", Text(host, "uploadData"));
            // On a first visit the sensor is unknown to the portal, so the button offers
            // registration and the customer field carries its marked background.
            Assert.Equal("#ffff9999", host.Find<EditText>("sensCustomer").BackgroundColor.ToString());

            host.Type("sensCustomer", "Tallinn Clinic");
            host.Type("sensName", "Ward 3");
            host.Type("sensGroup", "Dr. Tamm");
            host.Type("sensUrl", "clinic42");
            host.Click("uploadData");
            host.Wait();

            // The portal records uploads keyed by tag Id, and the body carries that Id as JSON.
            var tag = EvbeDorApplication.Current.LastEvbeDorTag;
            Assert.Contains("\"Id\":\"E0040150A1B2C3D4\"", _portal.Uploads[tag.Id]);
            Assert.Equal("Uploaded 50 measurements of E0040150A1B2C3D4", Text(host, "vMemory3"));

            // Leaving the screen and coming back reruns the portal check. The sensor is now
            // registered, so the button switches to uploading and the four fields come back from
            // the portal in the order typed.
            host.Menu("navigation_status");
            host.Menu("navigation_portal");
            host.Wait();
            Assert.Equal("Upload Data", Text(host, "uploadData"));
            Assert.Equal(new[] { "Tallinn Clinic", "Ward 3", "Dr. Tamm", "clinic42" }, new[] { "sensCustomer", "sensName", "sensGroup", "sensUrl" }.Select(id => Text(host, id)));
            // Uses the newest raw timestamp, read as Unix seconds and shown as a UTC DateTime
            // followed by " UTC time".
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(tag.MeasurementsRaw.Max(m => m.Timestamp)).UtcDateTime + " UTC time", Text(host, "vLastLoad"));
            Assert.Equal("Check Your Sensors (https://products.sensorportal.example/customer/?clinic42)", Text(host, "urlLink"));

            // the portal out of reach: the check says so
            _portal.Dispose();
            // With the portal gone, revisiting shows the connection message, including its
            // surrounding spaces, in place of the last-load time.
            host.Menu("navigation_portal");
            host.Wait();
            Assert.Equal(" No Connection ", Text(host, "vLastLoad"));
        }

        [Fact]
        public void Upload_with_an_empty_customer_sends_nothing()
        {
            var host = ScreenTests.StartAndRead("temperature_1734");
            host.Menu("navigation_portal");
            host.Wait();
            host.Type("sensName", "Ward 3");
            host.Type("sensUrl", "clinic42");

            // There is no Wait here, because the empty customer is rejected before anything is
            // sent.
            host.Click("uploadData");

            Assert.Contains("toast \"Customer, Name or Group EMPTY\"", host.Show());
            Assert.Empty(_portal.Uploads);
            host.Menu("navigation_portal");
            host.Wait();
            // Nothing was registered, so a later check still offers registration.
            Assert.Equal("Register Sensor", Text(host, "uploadData"));
        }

        [Fact]
        public void Send_email_writes_csv_and_html_reports_and_starts_the_chooser()
        {
            var host = ScreenTests.StartAndRead("humidity_1734");
            host.Menu("navigation_portal");

            host.Click("sendEmail");
            host.Wait();

            // Exactly one activity is started: a chooser wrapping the email intent.
            var chooser = Assert.Single(host.Started);
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            var email = (Intent)chooser.Extras[Intent.ExtraIntent];
            Assert.Equal("EvbeDor measurements E0040150A1B2D0E5", email.Extras[Intent.ExtraSubject]);
            var files = ((Java.Util.ArrayList)email.Extras[Intent.ExtraStream]).Select(u => u.ToString().Substring("file://".Length)).ToList();
            var csv = File.ReadAllLines(files.Single(f => f.EndsWith(".csv")));
            Assert.Equal("UTC,Local Date,Temp,Humidity", csv[0]);
            Assert.EndsWith($",{host.Sensor.Temperatures[19]:0.0},{host.Sensor.Humidity[19]:0.0}", csv[20]);
            var html = File.ReadAllText(files.Single(f => f.EndsWith(".html")));
            Assert.Contains("<th>Humidity %</th>", html);
            Assert.Contains($",{host.Sensor.Humidity[19]:0.0}]];", html);
            Assert.Contains("var evbeDorSn = 'E0040150A1B2D0E5';", html);

            // a chooser that fails to start leaves the next share free to run
            var activity = (MainActivity)host.Top;
            // Context.ActivityStarter is static, so a throwing starter can make the start fail.
            // The original starter is restored before the second call. That call must then
            // succeed, which shows the failed share left nothing blocking.
            var starter = Context.ActivityStarter;
            Context.ActivityStarter = (context, intent) => throw new Java.Lang.RuntimeException("file URI exposed");
            Assert.ThrowsAny<Exception>(() => activity.ShareMeasurements("", true, false).Wait());
            Context.ActivityStarter = starter;
            Assert.True(activity.ShareMeasurements("", true, false).Result.Ok);
        }

        [Fact]
        public void Sharing_without_measurements_or_format_reports_the_error()
        {
            var host = ScreenTests.StartAndRead("temperature_1734");
            // After logging stops, the share below finds no measurements to send.
            host.Click("stopLogging");
            host.Wait();
            var activity = (MainActivity)host.Top;

            // A fresh MainActivity not run by the host still shows the toast and completes its
            // task without starting anything.
            var share = new MainActivity().ShareEmailAsync();
            host.Wait();

            Assert.True(share.IsCompleted);
            Assert.Contains("toast \"No measurements\"", host.Show());
            Assert.Empty(host.Started);
            Assert.Equal("No output format selected", activity.ShareMeasurements("", false, false).Result.Error);
            // the permission dialog dismissed: Android reports empty results
            activity.OnRequestPermissionsResult(164, new string[0], new Android.Content.PM.Permission[0]);
        }
    }
}
