// Stand-in for the Android host (a host program is not rebuilt): it creates the app's [Application] class, runs the
// MainLauncher activity through its lifecycle, delivers NFC intents as Android does (foreground dispatch, else the
// activity whose intent filter takes the tag) and lets a user act on the screen, describing what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using OxyPlot.Xamarin.Android;

namespace Stubs
{
    public class AndroidHost
    {
        private readonly Assembly _app;
        private readonly List<Activity> _stack = new List<Activity>();
        public readonly List<Intent> Started = new List<Intent>();
        public SimulatedLogger Sensor { get; private set; }
        public Activity Top => _stack.LastOrDefault();
        public bool InBackground { get; private set; }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => new Handler().Post(() => d(state));
        }

        public AndroidHost(Assembly app)
        {
            _app = app;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Context.ActivityStarter = (context, intent) =>
            {
                // Implicit intents reach no activity here and are only recorded for Show. Android
                // would resolve them to a matching activity or offer a chooser.
                if (intent.Component == null)
                    Started.Add(intent);
                else
                    Start(intent.Component, intent);
            };
            // as in the manifest Xamarin generates, the one [Application] of the app and the assemblies it references
            var applicationType = _app.GetReferencedAssemblies().Select(Assembly.Load).Append(_app).SelectMany(a => a.GetTypes())
                .Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Instrumentation.CallApplicationOnCreate(application);
            Start(Types<ActivityAttribute>().Single(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher), new Intent("android.intent.action.MAIN"));
        }

        private IEnumerable<Type> Types<T>() where T : Attribute => _app.GetTypes().Where(t => t.GetCustomAttribute<T>() != null);

        private void Start(Type type, Intent intent)
        {
            // An activity type already on the stack is reused and moved to the top without
            // OnCreate. Android's standard launch mode creates a new instance.
            var activity = _stack.FirstOrDefault(a => a.GetType() == type);
            var previous = InBackground ? null : Top;
            if (previous != null && previous != activity)
                Instrumentation.CallActivityOnPause(previous);
            InBackground = false;
            if (activity == null)
            {
                activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                _stack.Add(activity);
                Instrumentation.CallActivityOnCreate(activity, null);
                if (activity.IsFinishing)
                {
                    _stack.Remove(activity);
                    Instrumentation.CallActivityOnDestroy(activity);
                    if (previous != null && Top == previous)
                        Instrumentation.CallActivityOnResume(previous);
                    return;
                }
            }
            else if (activity != previous)
            {
                _stack.Remove(activity);
                _stack.Add(activity);
            }
            else
            {
                return;
            }
            // An activity coming back from the stack gets OnStart here without the OnRestart that
            // Android calls first.
            Instrumentation.CallActivityOnStart(activity);
            Instrumentation.CallActivityOnResume(activity);
            if (previous != null)
                Instrumentation.CallActivityOnStop(previous);
        }

        // hold a simulated sensor to the phone
        public void Tap(string path)
        {
            Sensor = SimulatedLogger.Load(path);
            bool ndef = Sensor.Tag.GetTechList().Contains("android.nfc.tech.Ndef");
            var intent = new Intent(ndef ? NfcAdapter.ActionNdefDiscovered : "android.nfc.action.TAG_DISCOVERED").PutExtra(NfcAdapter.ExtraTag, Sensor.Tag).SetType(Sensor.Mime);
            var foreground = NfcAdapter.GetDefaultAdapter(null).ForegroundActivity;
            if (foreground != null)
            {
                Instrumentation.CallActivityOnPause(foreground);
                Instrumentation.CallActivityOnNewIntent(foreground, intent);
                Instrumentation.CallActivityOnResume(foreground);
                return;
            }
            // Only NDEF tags are routed, to the first activity whose filter has the action and the
            // exact MIME type. Android also matches wildcard types, falls back to TECH_DISCOVERED
            // and TAG_DISCOVERED, and offers a chooser when several activities match.
            var filtered = ndef ? Types<ActivityAttribute>().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains(intent.Action) && (f.DataMimeType == null || f.DataMimeType == Sensor.Mime))) : null;
            if (filtered != null)
                Start(filtered, intent);
        }

        public void Remove() => Sensor?.Remove();

        // lets background work finish (nothing posted for 1 s, nothing queued on the thread pool) and runs what it posted to the main thread
        public void Wait()
        {
            var quiet = DateTime.Now;
            var deadline = DateTime.Now.AddSeconds(15);
            while (DateTime.Now < deadline)
            {
                if (Looper.MainLooper.RunPending())
                    quiet = DateTime.Now;
                else if (DateTime.Now - quiet > TimeSpan.FromMilliseconds(1000) && ThreadPool.PendingWorkItemCount == 0 && ObsaTix.EvbeDorApplication.Current.NfcStatus != ObsaTix.NfcStatus.Reading)
                    return;
                Thread.Sleep(10);
            }
        }

        public T Find<T>(string id) where T : View => Top.FindViewById<T>(LayoutInflater.Id("Id", id));

        public void Menu(string id) => Find<BottomNavigationView>("navigation").Select(LayoutInflater.Id("Id", id));

        public void Click(string id) => Find<Button>(id).PerformClick();

        public void Choose(int item) => AlertDialog.Showing.Choose(item);

        public void Type(string id, string text) => Find<EditText>(id).Text = text;

        // the app to the background
        public void Home()
        {
            Instrumentation.CallActivityOnPause(Top);
            Instrumentation.CallActivityOnStop(Top);
            InBackground = true;
        }

        // the app back from the launcher
        public void Open()
        {
            InBackground = false;
            // As in Start, no OnRestart comes before OnStart, unlike Android.
            Instrumentation.CallActivityOnStart(Top);
            Instrumentation.CallActivityOnResume(Top);
        }

        public string Show()
        {
            var sb = new StringBuilder("[" + Top.GetType().Name + (InBackground ? ", in background" : "") + "]\n");
            foreach (var view in Top.ContentView.All().Where(v => v.Id != 0))
            {
                sb.Append(LayoutInflater.Name("Id", view.Id)).Append(' ').Append(view.GetType().Name);
                if (view.Visibility != ViewStates.Visible)
                    sb.Append(" (").Append(view.Visibility.ToString().ToLower()).Append(')');
                if (view is TextView text)
                    sb.Append(" \"").Append(text.Text).Append('"');
                if (view.BackgroundColor != null)
                    sb.Append(" background ").Append(view.BackgroundColor);
                if (view is ImageView image && image.ImageResource != 0)
                    sb.Append(" image ").Append(LayoutInflater.Name("Drawable", image.ImageResource));
                if (view is ProgressBar bar && bar.IndeterminateDrawable.Tint != null)
                    sb.Append(" tint ").Append(new Android.Graphics.Color(bar.IndeterminateDrawable.Tint.Value));
                if (view is BottomNavigationView navigation)
                    sb.Append(": ").Append(string.Join(" | ", navigation.Menu.Select(i => LayoutInflater.Name("Id", i.ItemId) + " " + i.Title)));
                if (view is PlotView plot && plot.Model != null)
                {
                    sb.Append("\n  axes: ").Append(string.Join(", ", plot.Model.Axes.Select(a => $"{a.GetType().Name} {a.Position} \"{a.Title}\"")));
                    sb.Append("\n  series: ").Append(string.Join(", ", plot.Model.Series.Select(s => s.GetType().Name + " " + ((dynamic)s).Points.Count + " points")));
                }
                sb.Append('\n');
            }
            if (AlertDialog.Showing != null)
                sb.Append("dialog \"").Append(AlertDialog.Showing.Title).Append("\": ").Append(string.Join(" | ", AlertDialog.Showing.Items.Select((item, i) => i + " " + item))).Append('\n');
            lock (Toast.Shown)
            {
                Toast.Shown.ForEach(t => sb.Append("toast \"").Append(t).Append("\"\n"));
                Toast.Shown.Clear();
            }
            foreach (var intent in Started)
                sb.Append("started ").Append(Describe(intent)).Append('\n');
            Started.Clear();
            return sb.ToString();
        }

        private static string Describe(object value) => value switch
        {
            Intent intent => intent + " extras {" + string.Join(", ", intent.Extras.Select(e => e.Key + "=" + Describe(e.Value))) + "}",
            string s => s,
            System.Collections.IEnumerable list => "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]",
            _ => value?.ToString()
        };
    }
}
