// Stand-in for Android.App of Mono.Android (Application, Activity and its lifecycle, PendingIntent, the manifest
// attributes) and Instrumentation, through which the host drives an app's lifecycle as Android does.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; private set; }

        public Application() { Context = this; }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public string Title { get; set; }
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }
        public global::Android.App.Application Application => global::Android.App.Application.Context as global::Android.App.Application;
        public LayoutInflater LayoutInflater { get; } = new LayoutInflater();
        // host: the views on screen
        public View ContentView { get; private set; }

        public void SetContentView(int layoutResID) { ContentView = LayoutInflater.Inflate(layoutResID, null); }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>
        /// Always returns true and never checks whether a content view is already set, unlike
        /// Android, which throws once content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        /// <summary>
        /// The callback runs at once, on the calling thread, with the CheckSelfPermission results.
        /// Android instead shows a system dialog and calls OnRequestPermissionsResult later.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => CheckSelfPermission(p)));

        /// <summary>
        /// Always false here, while Android answers true after the user has denied the permission
        /// once.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>
        /// Only sets IsFinishing; unlike Android, it does not drive the activity on to OnPause,
        /// OnStop and OnDestroy.
        /// </summary>
        public void Finish() { IsFinishing = true; }

    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent { Intent = intent };
    }

    // host: calls the lifecycle methods of an application or activity as Android's ActivityThread does
    public static class Instrumentation
    {
        public static void CallApplicationOnCreate(Application app) => app.OnCreate();
        public static void CallActivityOnCreate(Activity a, Bundle b) => a.OnCreate(b);
        public static void CallActivityOnStart(Activity a) => a.OnStart();
        public static void CallActivityOnResume(Activity a) => a.OnResume();
        public static void CallActivityOnPause(Activity a) => a.OnPause();
        public static void CallActivityOnStop(Activity a) => a.OnStop();
        public static void CallActivityOnDestroy(Activity a) => a.OnDestroy();
        public static void CallActivityOnNewIntent(Activity a, Intent intent) => a.OnNewIntent(intent);
    }
}

namespace Android.Views
{
    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) { Flags |= flags; }
    }
}

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager => new FragmentManager(this);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0, Long = 1
    }
}
