/*
 * Main screen of the app: a bottom navigation bar picks a status, graph or portal fragment for the
 * last read tag. The OnEvbeDor overrides update the flags in Global and refresh the status
 * fragment. ShowScreen is the one place fragments are swapped, and UpdateConnection is how the
 * connection callbacks reach the status fragment. Sharing and logging requests are handed on to
 * base-class methods.
 */
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using EvbeDor_fragments.Fragments;
using ObsaTix;

namespace EvbeDor_fragments
{
    [Activity(Label = "EvbeDor", MainLauncher = true)]
    public class MainActivity : EvbeDorActivity
    {
        /// <summary>
        /// Latest instance whose OnCreate ran; ShareEmailAsync shares through it.
        /// </summary>
        private static MainActivity _running;
        private Android.Support.V4.App.Fragment _fragment;
        /// <summary>
        /// ShowScreen stores each chosen item here, even while no tag exists, and OnCreate shows
        /// this item.
        /// </summary>
        private int _screen = Resource.Id.navigation_status;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _running = this;
            SetContentView(Resource.Layout.activity_main);
            FindViewById<BottomNavigationView>(Resource.Id.navigation).NavigationItemSelected += (sender, e) => ShowScreen(e.Item.ItemId);
            ShowScreen(_screen);
        }

        // the screens show the last read tag; until there is one, the message asks for a sensor
        private void ShowScreen(int itemId)
        {
            _screen = itemId;
            if (EvbeDorApplication.Current.LastEvbeDorTag == null)
            {
                return;
            }
            // Once a tag exists the placeholder message is hidden, and nothing here shows it
            // again.
            FindViewById<TextView>(Resource.Id.message).Visibility = ViewStates.Gone;
            // Graph and portal items get Fragment2 and Fragment3. Any other id, status included,
            // gets Fragment1, and each call creates a new instance.
            if (itemId == Resource.Id.navigation_graph)
                _fragment = Fragment2.NewInstance();
            else if (itemId == Resource.Id.navigation_portal)
                _fragment = Fragment3.NewInstance();
            else
                _fragment = Fragment1.NewInstance();
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, _fragment).Commit();
            UpdateConnection();
        }

        /// <summary>
        /// Only the status fragment reacts; with another fragment, or none yet, nothing happens.
        /// </summary>
        private void UpdateConnection()
        {
            (_fragment as Fragment1)?.fragment1Connections();
        }

        public void StartLoggingMain(int interval, float minimum, float maximum)
        {
            // A false result, meaning no tag is connected, is only logged, and the user sees no
            // message.
            if (!StartLogging(interval, minimum, maximum))
            {
                LogConf.LogApp.W("StartLoggingMain: no sensor connected");
            }
        }

        // Fragment3 calls this on an activity Android never started (no context): share through the running one
        public async Task ShareEmailAsync()
        {
            var activity = _running ?? this;
            var result = await activity.ShareMeasurements("", true, true);
            if (!result.Ok)
            {
                Toast.MakeText(activity, result.Error, ToastLength.Long).Show();
            }
        }

        public override void OnEvbeDorTagConnected(EvbeDorTag tag, ConnectionInfo info)
        {
            // Every completed read switches to the status screen, whatever item was chosen before.
            Global.tagConnected = true;
            Global.readProgress = 0;
            ShowScreen(Resource.Id.navigation_status);
        }

        public override void OnEvbeDorTagDisconnected(DisconnectStatus status)
        {
            Global.tagConnected = false;
            Global.readProgress = 0;
            UpdateConnection();
        }

        public override void OnEvbeDorTagNotRecognized(Android.Nfc.Tag nfcTag)
        {
            Global.tagConnected = false;
            UpdateConnection();
        }

        public override void OnEvbeDorStartReadingMeasurements(string id, int countStored, int countTotal)
        {
            Global.tagConnected = true;
            Global.readProgress = 0;
            UpdateConnection();
        }

        public override void OnEvbeDorUpdateReadingMeasurements(string id, int countStored, int countTotal, float progress)
        {
            // With 100 measurements stored and 300 on the tag, 42 newly read give 42 / 200 = 0.21.
            Global.readProgress = progress;
            UpdateConnection();
        }

        public override void OnEvbeDorStartLoggingResult(bool success, int interval, float minimum, float maximum)
        {
            // Interval 0 on success means logging was stopped; interval 60 gives "Logging every 60
            // s".
            var text = !success ? "Start logging failed" : interval == 0 ? "Logging stopped" : "Logging every " + interval + " s";
            Toast.MakeText(this, text, ToastLength.Long).Show();
        }
    }
}
