/*
 * Shows the state of the tag held in EvbeDorApplication.Current.LastEvbeDorTag: its id, the first
 * and last logged readings with their times, the logging interval and the stored reading count,
 * plus the NFC connection state. OnCreateView inflates the layout, caches the widgets in fields,
 * wires the two buttons and fills the texts through Fragment1UpdateUi. fragment1Connections paints
 * the connection state, but OnCreateView calls it only when the shared Global.fragment1Created
 * flag is already set, so the first creation skips it. Both refresh methods are public and write
 * to the cached fields, so they need OnCreateView to have run first. Both buttons pass an interval
 * in seconds to MainActivity.StartLoggingMain, where 0 is the value used for stopping.
 */
using System;
using System.IO;
using Plugin.Connectivity;
using Android.App;
using Android;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using ValneLor;
using ObsaTix;
using Android.Support.Design.Widget;
using Newtonsoft.Json.Linq;
using Android.Nfc;
using Android.Util;
using Plugin.Connectivity.Abstractions;
using Android.Graphics;

namespace EvbeDor_fragments.Fragments
{
    public class Fragment1 : Android.Support.V4.App.Fragment
    {

        /// <summary>
        /// Receives the tag Id in Fragment1UpdateUi, not a user-entered name.
        /// </summary>
        private TextView _sensName;
        private TextView _lastResult;
        private TextView _firstResult;
        private TextView _status;
        private TextView _memory;
        private TextView _NFCText;
        /// <summary>
        /// Panel revealed by fragment1Connections when a tag is connected; each OnCreateView resets
        /// it to invisible.
        /// </summary>
        private LinearLayout _changeLayout;
        private ImageView _statusImg;
        private ImageView _imageEvbeDor;
        private ProgressBar _progressBar1;

        private Button _startLogging;
        private Button _stopLogging;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        // inflate the fragment's layout
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // Use this to return your custom view for this Fragment
            View view = inflater.Inflate(Resource.Layout.fragment_1, null);

            _sensName = view.FindViewById<TextView>(Resource.Id.sensName);
            _lastResult = view.FindViewById<TextView>(Resource.Id.vLastResult);
            _firstResult = view.FindViewById<TextView>(Resource.Id.vfirstResult);
            _status = view.FindViewById<TextView>(Resource.Id.vStatus);
            _memory = view.FindViewById<TextView>(Resource.Id.vMemory);
            _statusImg = view.FindViewById<ImageView>(Resource.Id.vStatusImg);
            _imageEvbeDor = view.FindViewById<ImageView>(Resource.Id.imageEvbeDor);
            _progressBar1 = view.FindViewById<ProgressBar>(Resource.Id.progressBar1);
            _NFCText = view.FindViewById<TextView>(Resource.Id.NFCText);

            _changeLayout = view.FindViewById<LinearLayout>(Resource.Id.changeLayout1);
            // Stays hidden until fragment1Connections sees Global.tagConnected.
            _changeLayout.Visibility = ViewStates.Invisible;

            _startLogging = view.FindViewById<Button>(Resource.Id.startLogging);
            _startLogging.Click += _startLogging_Click;

            _stopLogging = view.FindViewById<Button>(Resource.Id.stopLogging);
            _stopLogging.Click += _stopLogging_Click;

            // Runs after every field above is assigned, because it writes to those views.
            Fragment1UpdateUi();

            // The flag is false on the first creation, so the connection state is painted only
            // when the view is built again later.
            if (Global.fragment1Created)
            {
                fragment1Connections();
            }
            Global.fragment1Created = true;

            return view;
        }
        public static Fragment1 NewInstance()
        {
            // An empty Bundle is attached so Arguments is never null.
            return new Fragment1 { Arguments = new Bundle() };
        }

        /// <summary>
        /// Connected: NfcStatus text, green image, black spinner tint and a visible change panel.
        /// Not connected: grey image, #eb593d spinner tint and NfcStatus text; the change panel is
        /// left as it was.
        /// </summary>
        public void fragment1Connections()
        {
            if (Global.tagConnected)
            {
                _NFCText.Text = EvbeDorApplication.Current.NfcStatus.ToString();
                _imageEvbeDor.SetImageResource(Resource.Drawable.evbedor_1_3_green);

                _progressBar1.IndeterminateDrawable.SetTint((int)Android.Graphics.Color.ParseColor("#000000"));

                // readProgress is used as a fraction and overwrites the NfcStatus text set above,
                // e.g. 0.5 shows "50%".
                if (Global.readProgress > 0)   // to plot progress of reading during startup
                {
                    _NFCText.Text = (Global.readProgress * 100).ToString() + "%";
                    _imageEvbeDor.SetImageResource(Resource.Drawable.evbedor_1_3_green);
                }
                _changeLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                _imageEvbeDor.SetImageResource(Resource.Drawable.evbedor_1_3_grey);
                _progressBar1.IndeterminateDrawable.SetTint((int)Android.Graphics.Color.ParseColor("#eb593d"));
                _NFCText.Text = EvbeDorApplication.Current.NfcStatus.ToString();
            }
        }

        /// <summary>
        /// While logging, the last reading is MeasurementsRaw[CountReceived - 1] and the first is
        /// index 0; each line is built as temperature, then humidity if present, then time.
        /// </summary>
        public void Fragment1UpdateUi()
        {
            _sensName.Text =
                EvbeDorApplication.Current.LastEvbeDorTag.Id;

            if (EvbeDorApplication.Current.LastEvbeDorTag.IsLogging)
            {
                // Last Value display
                _lastResult.Text = EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[
                    EvbeDorApplication.Current.LastEvbeDorTag.CountReceived - 1].Temp.ToString() + "C ";
                _firstResult.Text = EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[0].Temp.ToString() + "C ";

                // additional readings if any sensor availabLe
                if (EvbeDorApplication.Current.LastEvbeDorTag.MimeType != null && 
                    EvbeDorApplication.Current.LastEvbeDorTag.MimeType.Equals("humidity/www.evbedor.ee"))
                {
                    // Humidity values are indexed in step with MeasurementsRaw, so the same
                    // CountReceived - 1 picks the matching last value.
                    _lastResult.Text = _lastResult.Text + EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements[EvbeDorExtra.Humidity][EvbeDorApplication.Current.LastEvbeDorTag.CountReceived - 1].Value.ToString() + "% ";
                    _firstResult.Text = _firstResult.Text + EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements[EvbeDorExtra.Humidity][0].Value.ToString() + "% ";
                }

                // Timestamp is read as Unix seconds, turned into UTC and printed with the current
                // culture's short "g" date-time pattern.
                DateTime dt =
                    DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                        EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[
                            EvbeDorApplication.Current.LastEvbeDorTag.CountReceived - 1].Timestamp)).UtcDateTime;
                _lastResult.Text = _lastResult.Text + dt.ToString("g");

                dt =
                    DateTimeOffset.FromUnixTimeSeconds(Convert.ToUInt32(
                        EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[0].Timestamp)).UtcDateTime;
                _firstResult.Text = _firstResult.Text + dt.ToString("g");

                // Interval is shown as seconds, e.g. 300 gives "Logging 300sec interval".
                _status.Text = "Logging " + EvbeDorApplication.Current.LastEvbeDorTag.Interval.ToString() + "sec interval";
                _statusImg.SetImageResource(Resource.Drawable.ic_measurement_2);

                // The stop button is visible only while the tag is logging.
                _stopLogging.Visibility = ViewStates.Visible;
            }
            else
            {
                _status.Text = "NOT measuring";
                _lastResult.Text = "NOT measuring";
                _firstResult.Text = "NOT measuring";
                _statusImg.SetImageResource(Resource.Drawable.ic_1);
                _stopLogging.Visibility = ViewStates.Invisible;
            }

            // The memory line uses CountTotal, whereas the readings above are indexed by
            // CountReceived.
            _memory.Text = EvbeDorApplication.Current.LastEvbeDorTag.CountTotal.ToString() + " readings";
        }


        // change interval by button
        void _startLogging_Click(object sender, EventArgs e)
        {
            // The item position chosen is mapped to seconds in the switch below, e.g. "Reset 3
            // min" at position 4 sends 180 and "Stop" at position 0 sends 0.
            new Android.App.AlertDialog.Builder(Activity)
            .SetTitle("Choose interval")
            .SetItems(new string[] { "Stop", "Reset 5s", "Reset 30s", "Reset 1 min", "Reset 3 min", "Reset 5 min", "Reset 30 min", "Reset 1 hour" },
                (dialog, args) =>
                {
                    // Stays 0 for any position not listed.
                    int tempInterval = 0;
                    switch (args.Which)
                    {
                        case 0:
                            tempInterval = 0;
                            break;
                        case 1:
                            tempInterval = 5;
                            break;
                        case 2:
                            tempInterval = 30;
                            break;
                        case 3:
                            tempInterval = 60;
                            break;
                        case 4:
                            tempInterval = 180;
                            break;
                        case 5:
                            tempInterval = 300;
                            break;
                        case 6:
                            tempInterval = 1800;
                            break;
                        case 7:
                            tempInterval = 3600;
                            break;
                    }

                    MainActivity mainActivity = new MainActivity();
                    // The chosen interval goes first; 0 and 40 are passed unchanged for every
                    // choice.
                    mainActivity.StartLoggingMain(tempInterval, 0, 40);

                }).Create().Show();

        }
        void _stopLogging_Click(object sender, EventArgs e)
        {
            // With no tag read yet there is nothing to stop.
            if (EvbeDorApplication.Current.LastEvbeDorTag == null)
            {
                return;
            }

            MainActivity mainActivity = new MainActivity();
            // Sends interval 0, the same value as the dialog's "Stop" entry.
            mainActivity.StartLoggingMain(0, 0, 40);
        }
    }
}
