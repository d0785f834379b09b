// Stand-in for Android.Content (Context, Intent, shared preferences, ContentValues), Android.Content.PM,
// Android.Content.Res (assets) and Android.Manifest of Mono.Android. An app's data lives under Context.DataRoot.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000, SingleTop = 0x20000000
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Context : Java.Lang.Object
    {
        // host: the app's data folder (databases, preferences, external files) and its packaged Assets folder
        public static string DataRoot { get; set; } = Path.Combine(Path.GetTempPath(), "evbedor-app");
        public static string AssetsRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        // host: receives what StartActivity starts
        public static Action<Context, Intent> ActivityStarter { get; set; }

        public Res.AssetManager Assets => new Res.AssetManager(AssetsRoot);

        /// <summary>
        /// The mode is ignored, and the set is kept only in memory, keyed by the combined path,
        /// where Android writes it to a file and reads it back after a restart.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(Path.Combine(DataRoot, "shared_prefs", name));

        public Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Path.Combine(DataRoot, "databases", name));

        /// <summary>
        /// The type argument is ignored, so every call gives the same folder; Android gives a
        /// subfolder named by type when type is not null.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Path.Combine(DataRoot, "external", "files"));

        /// <summary>
        /// Every permission reports Granted, where Android reports the state the user actually
        /// chose.
        /// </summary>
        public PM.Permission CheckSelfPermission(string permission) => PM.Permission.Granted;

        public virtual void StartActivity(Intent intent)
        {
            if (ActivityStarter == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            ActivityStarter(this, intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(Context packageContext, System.Type type) { Component = type; }

        public string Action { get; set; }
        public System.Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public string Type { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }

        public Java.Lang.Object GetParcelableExtra(string name) => Extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() => "Intent { act=" + Action + (Component != null ? " cmp=" + Component.Name : "") + (Type != null ? " typ=" + Type : "") + " }";
    }

    public interface ISharedPreferences
    {
        float GetFloat(string key, float defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    // preferences kept in memory for the life of the process, one set per file as on Android
    internal class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Files = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static SharedPreferences Get(string path)
        {
            lock (Files)
            {
                if (!Files.TryGetValue(path, out var prefs))
                    Files[path] = prefs = new SharedPreferences();
                return prefs;
            }
        }

        public float GetFloat(string key, float defValue) { lock (_values) return _values.TryGetValue(key, out var v) ? (float)v : defValue; }

        public string GetString(string key, string defValue) { lock (_values) return _values.TryGetValue(key, out var v) ? (string)v : defValue; }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _prefs;
            private readonly List<Action<Dictionary<string, object>>> _changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            public ISharedPreferencesEditor PutFloat(string key, float value) { _changes.Add(d => d[key] = value); return this; }

            public ISharedPreferencesEditor PutString(string key, string value) { _changes.Add(d => d[key] = value); return this; }

            public ISharedPreferencesEditor Remove(string key) { _changes.Add(d => d.Remove(key)); return this; }

            public bool Commit()
            {
                lock (_prefs._values)
                    _changes.ForEach(change => change(_prefs._values));
                // Always true here; Android returns false when writing the preferences to storage
                // fails.
                return true;
            }

            public void Apply() => Commit();
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, object value) { Values[key] = value; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0, Denied = -1
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        private readonly string _root;

        internal AssetManager(string root) { _root = root; }

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(_root, fileName));
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
