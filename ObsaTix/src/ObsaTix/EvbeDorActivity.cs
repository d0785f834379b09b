/*
 * Backs every screen that reads EvbeDor NFC tags: it routes NFC intents to the application object,
 * keeps per-tag user settings in shared preferences, and exports the last tag's readings as CSV or
 * HTML files sent through an email chooser. Settings properties build their preference key from a
 * constant prefix plus the current tag id, so each tag keeps its own values. Sharing runs on a
 * background task: it checks input, waits for the storage permission callback if needed, writes
 * each file, waits briefly for the media scanner, then starts the email intent. A volatile flag
 * lets only one share run at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Util;
using AndroidUri = Android.Net.Uri;
using File = Java.IO.File;
using NfcAdapter = Android.Nfc.NfcAdapter;

namespace ObsaTix
{
    /// <summary>
    /// Declares that this activity handles NDEF-discovered NFC intents; while it is in the
    /// foreground, OnResume also routes all tags to it through foreground dispatch.
    /// </summary>
    [IntentFilter(new[] {NfcAdapter.ActionNdefDiscovered})]
    public class EvbeDorActivity : Android.Support.V7.App.AppCompatActivity, IEvbeDorNfc
    {
        // Null when the device has no NFC adapter, so the dispatch calls in OnResume and OnPause
        // are guarded.
        private NfcAdapter _nfcAdapter;
        // Re-launches this same activity type with SingleTop, so tag intents from foreground
        // dispatch arrive in OnNewIntent of the running instance.
        private PendingIntent _pendingIntent;

        // Created in OnCreate on the UI thread and handed out by GetUiHandler so other code can
        // post work to this activity's thread.
        private Android.OS.Handler _handler;

        // Reads the NFC state held by the application object; the activity keeps no copy.
        protected NfcStatus NfcStatus
        {
            get => EvbeDorApplication.Current.NfcStatus;
        }

        // Assigned in OnCreate from the application's preferences, so none of the settings
        // properties below can be used before OnCreate has run.
        private Android.Content.ISharedPreferences prefs;

        // Per-tag alarm temperature, defaulting to 37 when nothing is stored. With no tag, ?.Id
        // gives null and C# concatenation yields the bare prefix, so the value is shared under
        // that key. Each set commits synchronously.
        public float AlarmTemp
        {
            get { return prefs.GetFloat(Constants.PrefsAlarmTempKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, 37f); }
            set { prefs.Edit().PutFloat(Constants.PrefsAlarmTempKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, value).Commit(); }
        }

        // Per-tag temperature correction, defaulting to 0.5 and keyed the same way as AlarmTemp.
        public float TempAdjust
        {
            get { return prefs.GetFloat(Constants.PrefsTempAdjustKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, 0.5f); }
            set { prefs.Edit().PutFloat(Constants.PrefsTempAdjustKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, value).Commit(); }
        }

        // Per-tag display name; an empty string means none has been saved.
        public string Name
        {
            get { return prefs.GetString(Constants.PrefsNameKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, String.Empty); }
            set { prefs.Edit().PutString(Constants.PrefsNameKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, value).Commit(); }
        }

        // Builds an HTML report by putting two asset templates around generated JavaScript data.
        // The tag's MIME type picks the humidity or the temperature template pair. The limits
        // become alarmLow and alarmHigh and default to 0 and 40.
        private string GetMeasurementHtml(int lowerLimit = 0, int higherLimit = 40)
        {
            var sb = new StringBuilder();
            // Forces '.' as the decimal separator so a locale that uses ',' cannot break the
            // JavaScript number literals.
            var numberFormatInfo = new NumberFormatInfo {NumberDecimalSeparator = "."};

            var txt0 = string.Empty;
            var txt1 = string.Empty;

            if (EvbeDorApplication.Current.LastEvbeDorTag.MimeType.Equals("humidity/www.evbedor.ee"))
            {
                using (var stream = new StreamReader(Assets.Open("raport0_humidity.txt")))
                {
                    txt0 = stream.ReadToEnd();
                }

                using (var stream = new StreamReader(Assets.Open("raport1_humidity.txt")))
                {
                    txt1 = stream.ReadToEnd();
                }
            }
            else
            {
                using (var stream = new StreamReader(Assets.Open("raport0.txt")))
                {
                    txt0 = stream.ReadToEnd();
                }

                using (var stream = new StreamReader(Assets.Open("raport1.txt")))
                {
                    txt1 = stream.ReadToEnd();
                }
            }


            // The first template must leave an array literal open, because the loop below writes
            // only its elements and the closing "];".
            sb.Append(txt0);

            var count = 0;

            // Writes each raw reading as [milliseconds, temperature]. For example, timestamp 60
            // with temperature 36.66 becomes [60000,36.7], since "0.0" rounds to one decimal.
            for (var i = 0; i < EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw.Count; i++)
            {
                var m = EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[i];
                sb.Append("[");
                sb.Append(m.Timestamp * 1000L);
                sb.Append(",");
                sb.Append(m.Temp.ToString("0.0", numberFormatInfo));
                sb.Append("]");
                // A comma is added after every element except the last, which keeps the array
                // valid for JavaScript.
                if (i != EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw.Count - 1)
                {
                    sb.Append(",");
                }
                else
                {
                    if (count == 30)
                    {
                        count = 0;
                        sb.AppendLine();
                    }
                }
            }

            sb.Append("];").AppendLine();

            // Humidity tags also get a second array, "data", built from the humidity extra series
            // in the same [ms,value] form. The indexer requires that series to exist for such
            // tags.
            if (EvbeDorApplication.Current.LastEvbeDorTag.MimeType.Equals("humidity/www.evbedor.ee"))
            {
                sb.Append("var data = [");

                var dataPrint = EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements[ValneLor.EvbeDorExtra.Humidity];
                count = 0;

                for (var i = 0; i < dataPrint.Count; i++)
                {
                    var m = dataPrint[i];
                    sb.Append("[");
                    sb.Append(m.Timestamp * 1000L);
                    sb.Append(",");
                    sb.Append(m.Value.ToString("0.0", numberFormatInfo));
                    sb.Append("]");
                    if (i != dataPrint.Count - 1)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        if (count == 30)
                        {
                            count = 0;
                            sb.AppendLine();
                        }
                    }
                }

                sb.Append("];").AppendLine();
            }

            // These variables are written after the data arrays and before the second template,
            // which is expected to read them.
            var ignoreSeconds = 60;

            sb.Append("var colorLow = '#4444ff';").AppendLine();
            sb.Append("var colorOk = '#44ff44';").AppendLine();
            sb.Append("var colorHigh = '#ff4444';").AppendLine();
            sb.Append("var ignoreAlarmSeconds = " + ignoreSeconds + ";").AppendLine();
            // The tag id is inserted between single quotes as it stands, so it appears in the
            // report as a JavaScript string.
            sb.Append("var evbeDorSn = '" + EvbeDorApplication.Current.LastEvbeDorTag.Id + "';").AppendLine();
            sb.Append("var itemDescription = 'desc';").AppendLine();
            sb.Append("var alarmHigh = " + higherLimit + ";").AppendLine();
            sb.Append("var alarmLow = " + lowerLimit + ";").AppendLine();

            sb.Append(txt1);
            return sb.ToString();
        }

        // Builds a CSV with one row per raw reading: Unix seconds, local time, temperature, then
        // one column per extra measurement series.
        private string GetMeasurementCsv()
        {
            var sb = new StringBuilder();
            var numberFormatInfo = new NumberFormatInfo {NumberDecimalSeparator = "."};

            sb
                .Append("UTC")
                .Append(",")
                .Append("Local Date")
                .Append(",")
                .Append("Temp");

            // Header and rows both iterate the same Keys collection of the unchanged dictionary,
            // so the extra columns line up with their headers.
            foreach (var key in EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements.Keys)
            {
                sb.Append($",{key}");
            }

            sb.AppendLine();

            for (var i = 0; i < EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw.Count; i++)
            {
                var m = EvbeDorApplication.Current.LastEvbeDorTag.MeasurementsRaw[i];
                sb.Append(m.Timestamp)
                    .Append(",");
                // Converts the stored seconds to local time only for the second column; the first
                // column keeps the raw UTC seconds.
                var di = DateTimeOffset.FromUnixTimeSeconds(m.Timestamp);
                di = di.ToLocalTime();

                sb.Append(di.ToString("dd.MM.yyyy HH:mm:ss"))
                    .Append(",")
                    .Append(m.Temp.ToString("0.0", numberFormatInfo));

                // Reads the extra series at the same index as the raw reading. Each series must
                // therefore hold at least as many entries as MeasurementsRaw, or the indexer
                // throws.
                foreach (var key in EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements.Keys)
                {
                    var extraMeasurements = EvbeDorApplication.Current.LastEvbeDorTag.ExtraMeasurements[key];
                    sb.Append(",")
                        .Append(extraMeasurements[i].Value.ToString("0.0", numberFormatInfo));
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }


        // Writes the text to the app's external files folder on a thread-pool task, asks the media
        // scanner to index it, waits up to five seconds, and returns the file whatever the scan
        // outcome.
        private Task<File> WriteFileAsync(string fileName, string body)
        {
            return Task.Factory.StartNew(() =>
            {
                // GetExternalFilesDir(null) is the app-specific external folder; Mkdir runs only
                // when it is missing.
                var folder = new File(GetExternalFilesDir(null).AbsolutePath);
                if (!folder.Exists())
                    folder.Mkdir();

                var path = folder.AbsolutePath + File.Separator + fileName;
                LogConf.LogShare.V($"WriteFile {path}");


                var outputFile = new File(path);
                var outputStream = new FileWriter(path);
                outputStream.Append(body);
                outputStream.Close();

                // scanPath is used only for logging. It drops the first four path segments: for
                // "/storage/emulated/0/Android/data/app/files" it gives "data/app/files/", and for
                // four or fewer segments it keeps the full path.
                var sp = folder.AbsolutePath.Split(new[] {File.Separator}, StringSplitOptions.RemoveEmptyEntries);

                var scanPath = "";


                if (sp.Length > 4)
                {
                    for (int i = 4; i < sp.Length; i++)
                    {
                        scanPath += sp[i] + File.Separator;
                    }
                }
                else
                {
                    scanPath = folder.AbsolutePath;
                }

                var scanFilePaths = new[] {path};


                LogConf.LogShare.V($"ScanFiles {scanPath}, {fileName}");

                // Tracks the paths still waiting for a callback; the task completes once the list
                // empties.
                var scanArrayList = new List<string>(scanFilePaths);

                var taskSourceScan = new TaskCompletionSource<bool>();
                try
                {
                    // The scanner reports back on another thread through ScanCompleteListener. If
                    // ScanFile throws, the error is logged and the wait below simply runs out.
                    MediaScannerConnection.ScanFile(
                        this,
                        scanFilePaths,
                        null,
                        new ScanCompleteListener(
                            (scannedPath, uri) =>
                            {
                                scanArrayList.Remove(scannedPath);
                                LogConf.LogShare.V($"Scan done on path {scannedPath}");
                                if (scanArrayList.Count == 0)
                                {
                                    LogConf.LogShare.I("Scan all done!");
                                    // After a timeout the source is canceled, so a late callback
                                    // skips SetResult, which would otherwise throw on a canceled
                                    // source.
                                    if (!taskSourceScan.Task.IsCanceled)
                                        taskSourceScan.SetResult(true);
                                }
                            })
                    );
                }
                catch (Exception ex)
                {
                    LogConf.LogShare.E($"MediaScannerConnection error {ex}");
                }

                LogConf.LogShare.V("Wait for scan");
                // Blocks this worker thread, not the UI thread, for at most five seconds.
                taskSourceScan.Task.Wait(TimeSpan.FromSeconds(5));
                if (!taskSourceScan.Task.IsCompleted)
                {
                    LogConf.LogShare.W("Media scan timeout");
                    taskSourceScan.TrySetCanceled();
                }

                LogConf.LogShare.V("Done waiting for scan");

                LogConf.LogShare.V(
                    $"After scan path:{outputFile.AbsolutePath} isFile:{outputFile.IsFile} exists:{outputFile.Exists()} path:{outputFile.Path}");

                return new File(path);
            });
        }

        // The CSV text is built on the calling thread, because the argument is evaluated before
        // WriteFileAsync starts its task. The name is tag id plus local time with dots instead of
        // colons.
        private Task<File> GetMeasurementCsvFileAsync()
        {
            var fileName = EvbeDorApplication.Current.LastEvbeDorTag.Id + " " + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") +
                    ".csv";
            return WriteFileAsync(fileName, GetMeasurementCsv());
        }

        // Same naming as the CSV file. A CSV and HTML export made in the same second share a stem
        // and differ only by extension.
        private Task<File> GetMeasurementHtmlFileAsync(int lowLimit = 0, int highLimit = 40)
        {
            var fileName = EvbeDorApplication.Current.LastEvbeDorTag.Id + " " + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") +
                    ".html";
            return WriteFileAsync(fileName, GetMeasurementHtml(lowLimit, highLimit));
        }

        // Set while a share is running so that a second ShareMeasurements call returns "Share
        // active" instead of running in parallel.
        private volatile bool _isShareActive;
        // Completed by OnRequestPermissionsResult; ShareMeasurements blocks on its Result while
        // the permission dialog is shown.
        private TaskCompletionSource<bool> _taskSharePermissionRequest;
        private const int RequestCodeWriteExternalStorage = 164;

        // Completes the pending permission wait only for this request code and only while a share
        // is active. The result is true only when the first grant entry is Granted; an empty array
        // counts as denied.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == RequestCodeWriteExternalStorage)
            {
                LogConf.LogShare.V($"OnRequestPermissionsResult {string.Join(",", permissions)} {string.Join(",", grantResults)}");
                if (_isShareActive)
                    _taskSharePermissionRequest?.TrySetResult(grantResults.Length > 0 && grantResults[0] == Permission.Granted);
            }
        }

        // Runs the whole share on a background task, so it can block on permission and file tasks
        // without freezing the UI. Failures that are expected come back as a ShareResult with an
        // error; file-creation and unexpected chooser errors are rethrown.
        public Task<ShareResult> ShareMeasurements(string email, bool csv, bool html, int lowLimit = 0,
            int highLimit = 40)
        {
            return Task.Factory.StartNew(() =>
            {
                LogConf.LogShare.D($"Start share: {email} csv: {csv} html: {html}");
                // The checks run in order: no format selected, then no measurements (a null list
                // counts as zero), then a share already in progress. None of them changes the
                // active flag.
                if (!csv && !html)
                {
                    return new ShareResult("No output format selected");
                }

                if ((EvbeDorApplication.Current.LastMeasurementsRaw?.Count ?? 0) == 0)
                {
                    return new ShareResult("No measurements");
                }

                if (_isShareActive)
                    return new ShareResult("Share active");

                _isShareActive = true;

                // When write permission is missing, it requests it and waits for the callback.
                // This works only because the task is off the UI thread, which must stay free to
                // deliver OnRequestPermissionsResult.
                if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) !=
                    Permission.Granted)
                {
                    LogConf.LogShare.V("Permission not granted!");
                    ShouldShowRequestPermissionRationale(Android.Manifest.Permission.WriteExternalStorage);
                    _taskSharePermissionRequest = new TaskCompletionSource<bool>();
                    RequestPermissions(new string[] {Android.Manifest.Permission.WriteExternalStorage},
                        RequestCodeWriteExternalStorage);
                    LogConf.LogShare.V("Wait for user to grant permission");
                    if (_taskSharePermissionRequest.Task.Result)
                        LogConf.LogShare.V("User granted permission");
                    else
                    {
                        LogConf.LogShare.V("User didnt grant permission");
                        _isShareActive = false;
                        return new ShareResult("Permission not granted");
                    }
                }


                // The CSV and HTML files are written in parallel, one task per selected format.
                var taskList = new List<Task<File>>();

                if (csv)
                {
                    taskList.Add(GetMeasurementCsvFileAsync());
                }

                if (html)
                {
                    taskList.Add(GetMeasurementHtmlFileAsync(lowLimit, highLimit));
                }

                LogConf.LogShare.V("Waiting for all file creation tasks!");
                try
                {
                    Task.WaitAll(taskList.ToArray());
                }
                catch (AggregateException)
                {
                    _isShareActive = false;
                    throw;
                }
                LogConf.LogShare.V("Waiting for all file creation tasks DONE!");

                var uris = new ArrayList();
                foreach (var task in taskList)
                {
                    var file = task.Result;
                    // A null file ends the share with an error and clears the flag before
                    // returning.
                    if (file == null)
                    {
                        _isShareActive = false;
                        return new ShareResult("Couldn't create file");
                    }

                    var uri = AndroidUri.FromFile(file);
                    LogConf.LogShare.D("URI = " + uri.ToString());
                    uris.Add(uri);
                }

                // Sends all files in one multi-attachment intent; message/rfc822 limits the
                // chooser to email apps, and the address goes in as a one-element array.
                var emailIntent = new Intent(Intent.ActionSendMultiple);
                emailIntent.SetType("message/rfc822");
                emailIntent.PutExtra(Intent.ExtraEmail, new[] {email});
                emailIntent.PutExtra(Intent.ExtraSubject, "EvbeDor measurements " + EvbeDorApplication.Current.LastEvbeDorTag.Id);
                // EXTRA_STREAM carries the list of file URIs built above, one per written file.
                emailIntent.PutExtra(Intent.ExtraStream, uris);
                try
                {
                    LogConf.LogShare.D("Send mail!");
                    StartActivity(Intent.CreateChooser(emailIntent, "Send mail..."));
                }
                catch (ActivityNotFoundException)
                {
                    _isShareActive = false;
                    return new ShareResult("There are no email clients installed");
                }
                catch (Exception)
                {
                    _isShareActive = false;
                    throw;
                }

                // The flag is cleared once the chooser has been started, not when the email is
                // sent.
                _isShareActive = false;

                return new ShareResult(true);
            });
        }

        // Per-tag date stored as a short date string and read back with TryParse. A missing or
        // unparseable value returns default(DateTime), year 1.
        public DateTime Birthday
        {
            get
            {
                if (DateTime.TryParse(
                    prefs.GetString(Constants.PrefsBirthdayKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, String.Empty),
                    out var res))
                {
                    return res;
                }

                return new DateTime();
            }
            set
            {
                prefs.Edit().PutString(Constants.PrefsBirthdayKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, value.ToShortDateString()).Commit();
            }
        }

        // A null value is stored as an empty string. Reading it back parses that string, so the
        // getter returns an empty Uri object rather than null.
        public AndroidUri ImageUri
        {
            get
            {
                var s = Constants.PrefsImageUriKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id;
                var uri = AndroidUri.Parse(prefs.GetString(s, String.Empty));

                LogConf.LogMetadata.V($"Get ImageUri {s}=>{uri}");
                return uri;
            }
            set
            {
                var s = Constants.PrefsImageUriKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id;
                var uri = value == null ? String.Empty : value.ToString();
                LogConf.LogMetadata.V($"Set ImageUri {s}=>{uri}");
                prefs.Edit().PutString(s, uri).Commit();
            }
        }

        // NaN is the default, so callers can tell "never set" from a stored zero by using
        // float.IsNaN.
        public float ImageTranslationX
        {
            get
            {
                var s = Constants.PrefsImageTransXKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id;
                var res = prefs.GetFloat(s, float.NaN);

                LogConf.LogMetadata.V($"Get ImageTranslationX {s}=>{res}");

                return res;
            }
            set
            {
                var s = Constants.PrefsImageTransXKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id;

                LogConf.LogMetadata.V($"Set ImageTranslationX {s}=>{value}");

                prefs.Edit().PutFloat(s, value).Commit();
            }
        }

        // Same storage and NaN default as ImageTranslationX, for the vertical offset.
        public float ImageTranslationY
        {
            get
            {
                var s = Constants.PrefsImageTransYKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id;
                var res = prefs.GetFloat(s, float.NaN);

                LogConf.LogMetadata.V($"Get ImageTranslationY {s}=>{res}");

                return res;
            }
            set
            {
                var s = Constants.PrefsImageTransYKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id;

                LogConf.LogMetadata.V($"Set ImageTranslationY {s}=>{value}");

                prefs.Edit().PutFloat(s, value).Commit();
            }
        }

        // Per-tag image scale, also NaN when nothing is stored.
        public float ImageScale
        {
            get { return prefs.GetFloat(Constants.PrefsImageScaleKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, float.NaN); }
            set { prefs.Edit().PutFloat(Constants.PrefsImageScaleKey + EvbeDorApplication.Current.LastEvbeDorTag?.Id, value).Commit(); }
        }

        public String StartOfMeasuring => "Just nüüd";
        public String DeviceAge => "1 nädal";
        public String DeviceState => "Töökorras";

        // Exposes the application's last processed measurement list; the activity keeps no copy.
        public List<EvbeDorTag.Measurement> Measurements
        {
            get => EvbeDorApplication.Current.LastMeasurements;
            set => throw new NotImplementedException();
        }

        public List<EvbeDorTag.Measurement> MeasurementsRaw
        {
            get => EvbeDorApplication.Current.LastMeasurementsRaw;
            set => throw new NotImplementedException();
        }

        // Empty hooks for the NFC listener interface. The activity is registered with the
        // application between OnStart and OnStop, and subclasses override only the events they
        // need.
        public virtual void OnEvbeDorTagNotRecognized(Tag nfcTag)
        {
        }

        public virtual void OnEvbeDorTagConnected(EvbeDorTag tag, ConnectionInfo info)
        {
        }

        public virtual void OnEvbeDorTagDisconnected(DisconnectStatus status)
        {
        }

        public virtual void OnEvbeDorStartReadingMeasurements(string id, int countStored, int countTotal)
        {
        }

        public virtual void OnEvbeDorUpdateReadingMeasurements(string id, int countStored, int countTotal, float progress)
        {
        }

        public virtual void OnEvbeDorStartLoggingResult(bool success, int interval, float minimum, float maximum)
        {
        }

        // Passes the logging request to the application object and returns its result.
        protected bool StartLogging(int interval, float minimum, float maximum)
        {
            return EvbeDorApplication.Current.StartLogging(interval,minimum,maximum);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LogConf.LogLifeCycles.D(string.Format("OnCreate {0} {1}", Title, GetHashCode()));
            // The window feature is requested right after base.OnCreate, before any content is
            // set, as Android requires.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            _handler = new Handler();
            _nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            // Builds the foreground-dispatch PendingIntent once per activity instance, targeting
            // the runtime type so subclasses receive their own intents.
            _pendingIntent = PendingIntent.GetActivity(this, 0,
                new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop), 0);
            prefs = EvbeDorApplication.Current.Prefs;
        }

        // Passes each new intent, including NFC tags from foreground dispatch, to the application
        // for parsing.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            (Application as EvbeDorApplication)?.OnNewNfcIntent(intent);
        }

        protected override void OnResume()
        {
            LogConf.LogLifeCycles.D(string.Format("OnResume {0} {1}", Title, GetHashCode()));
            base.OnResume();

            // Foreground dispatch with null filters and tech lists sends every discovered tag to
            // this activity while it is resumed.
            if (_nfcAdapter != null)
            {
                _nfcAdapter.EnableForegroundDispatch(this, _pendingIntent, null, null);
            }
        }

        // Registers as an NFC listener for the visible lifetime; OnStop removes it, so hidden
        // activities get no tag callbacks.
        protected override void OnStart()
        {
            LogConf.LogLifeCycles.D(string.Format("OnStart {0} {1}", Title, GetHashCode()));
            base.OnStart();
            (Application as EvbeDorApplication)?.AddEvbeDorNfcListener(this);
        }

        protected override void OnPause()
        {
            LogConf.LogLifeCycles.D(string.Format("OnPause {0} {1}", Title, GetHashCode()));
            base.OnPause();
            // Android requires foreground dispatch to be disabled before the activity leaves the
            // foreground, so this pairs with OnResume.
            if (_nfcAdapter != null)
            {
                _nfcAdapter.DisableForegroundDispatch(this);
            }
        }

        protected override void OnDestroy()
        {
            LogConf.LogLifeCycles.D(string.Format("OnDestroy {0} {1}", Title, GetHashCode()));

            base.OnDestroy();
        }

        // Removes the listener before base.OnStop, the reverse of the order used in OnStart.
        protected override void OnStop()
        {
            LogConf.LogLifeCycles.D(string.Format("OnStop {0} {1}", Title, GetHashCode()));
            (Application as EvbeDorApplication)?.RemoveEvbeDorNfcListener(this);
            base.OnStop();
        }

        public Handler GetUiHandler()
        {
            return _handler;
        }

        private List<EvbeDorTag.Measurement> Test(bool random, bool halfDay = false, int unifiedCount = 1)
        {
            var l = new List<EvbeDorTag.Measurement>();
            var temp1 = 34;
            var temp2 = 39;

            var temp = (float) temp2;

            long next = 0;

            if (halfDay)
            {
                next = DateTime.Now.AddDays(-0.25).ToTimestamp();
            }
            else
            {
                next = DateTime.Now.AddDays(-0.5).ToTimestamp();
            }

            var max = halfDay ? 360 : 720;
            var ra = new System.Random();
            for (var i = 0; i < max; i++)
            {
                if (random)
                {
                    var res = ra.NextDouble() * ra.Next(-1, 1);
                    if (temp + res < temp1 || temp + res > temp2)
                    {
                        res *= -1;
                    }

                    temp += (float) res;
                }
                else
                {
                    if (i % unifiedCount == 0)
                    {
                        if (Math.Abs(temp - temp2) < float.Epsilon)
                        {
                            temp = temp1;
                        }
                        else
                        {
                            temp = temp2;
                        }
                    }
                }

                l.Add(new EvbeDorTag.Measurement((int) next, temp));

                next += 60;
            }


            return l;
        }

        private List<EvbeDorTag.Measurement> Test2(bool halfDay = false)
        {
            var l = new List<EvbeDorTag.Measurement>();
            long t = 0;
            float temp = 0;
            if (halfDay)
            {
                t = DateTime.Now.AddDays(-0.25).ToTimestamp();
            }
            else
            {
                t = DateTime.Now.AddDays(-0.5).ToTimestamp();
            }

            var max = halfDay ? 360 : 720;

            for (var i = 0; i < max; i++)
            {
                temp = 40f;

                l.Add(new EvbeDorTag.Measurement((int) t, temp));

                t += 60;
            }


            return l;
        }

        // Adapts a C# delegate to the Java scan callback; deriving from Java.Lang.Object lets
        // Android call it.
        private class ScanCompleteListener : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener
        {
            private readonly Action<string, AndroidUri> _action;

            public ScanCompleteListener(Action<string, AndroidUri> action)
            {
                _action = action;
            }

            public void OnScanCompleted(string path, AndroidUri uri)
            {
                _action?.Invoke(path, uri);
            }
        }

        // Result of a share. Error is kept only when Ok is false, so a successful result always
        // has a null Error.
        public class ShareResult
        {
            public readonly bool Ok;
            public readonly string Error;

            public ShareResult(bool ok, string error)
            {
                Ok = ok;
                if (!ok)
                    Error = error;
            }

            /// <summary>
            /// ShareResult(true) means success with no message.
            /// </summary>
            public ShareResult(bool ok) : this(ok, null)
            {
            }

            /// <summary>
            /// A message-only result is always a failure.
            /// </summary>
            public ShareResult(string error) : this(false, error)
            {
            }
        }
    }
}
