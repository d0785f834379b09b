// Stand-in for the views and widgets of Mono.Android and the support libraries that the screens use: View, LayoutInflater
// (inflates Resources/layout/*.xml, mapping @+id/name to Resource.Id.name), TextView, EditText, Button, ImageView,
// ProgressBar, layouts, Toast, AlertDialog, Color, Html, support Fragment/FragmentManager and BottomNavigationView.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0, Invisible = 4, Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public Color? BackgroundColor { get; private set; }
        public List<View> Children { get; } = new List<View>();

        public void SetBackgroundColor(Color color) { BackgroundColor = color; }

        public T FindViewById<T>(int id) where T : View => All().OfType<T>().FirstOrDefault(v => v.Id == id);

        // host: this view and all below it, depth first
        public IEnumerable<View> All() => new[] { this }.Concat(Children.SelectMany(c => c.All()));
    }

    public class ViewGroup : View
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";

        // the app's generated Resource class (Resource.Layout, Resource.Id, ...)
        private static Type _resources;
        public static Type Resources => _resources ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
            .First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);

        public static string Name(string kind, int id) =>
            Resources.GetNestedType(kind)?.GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue() == id)?.Name;

        public static int Id(string kind, string name) => (int)Resources.GetNestedType(kind).GetField(name).GetRawConstantValue();

        public static XElement Load(string kind, string name) =>
            XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", kind, name + ".xml"));

        /// <summary>
        /// The root argument is ignored. Android adds the inflated view to a non-null root and
        /// returns the root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => Create(Load("layout", Name("Layout", resource)));

        private static View Create(XElement e)
        {
            var name = e.Name.LocalName;
            var type = name.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).First(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                : Type.GetType("Android.Widget." + name) ?? Type.GetType("Android.Views." + name);
            var view = (View)Activator.CreateInstance(type);
            var id = (string)e.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = Id("Id", id.Substring(id.IndexOf('/') + 1));
            if (view is Android.Widget.TextView text)
                text.Text = (string)e.Attribute(AndroidNs + "text") ?? "";
            if (view is Android.Support.Design.Widget.BottomNavigationView navigation)
                navigation.Menu.AddRange(Load("menu", ((string)e.Attribute(AppNs + "menu")).Substring(6)).Elements("item")
                    .Select(i => new Android.Support.Design.Widget.BottomNavigationView.MenuItem(Id("Id", ((string)i.Attribute(AndroidNs + "id")).Substring(5)), (string)i.Attribute(AndroidNs + "title"))));
            view.Children.AddRange(e.Elements().Select(Create));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; }
        /// <summary>
        /// Setting stores only the plain text, so spans are lost, while Android keeps them.
        /// </summary>
        public ISpanned TextFormatted { get => new Html.Spanned(Text); set => Text = value.ToString(); }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
        public event EventHandler Click;

        /// <summary>
        /// Always returns true, whereas Android returns true only when a click listener was
        /// registered.
        /// </summary>
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public class ImageView : View
    {
        public int ImageResource { get; private set; }

        public void SetImageResource(int resId) { ImageResource = resId; }
    }

    public class ProgressBar : View
    {
        public Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; } = new Android.Graphics.Drawables.Drawable();
    }

    public class LinearLayout : ViewGroup
    {
    }

    public class FrameLayout : ViewGroup
    {
    }

    public class Toast : Java.Lang.Object
    {
        // host: the toasts shown so far
        public static readonly List<string> Shown = new List<string>();

        private string _text;

        /// <summary>
        /// Context and duration are ignored; only the text is kept, for Shown.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show()
        {
            lock (Shown)
                Shown.Add(_text);
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));

        private readonly int _argb;

        public Color(int argb) { _argb = argb; }

        /// <summary>
        /// Only #RRGGBB and #AARRGGBB forms are handled here; Android also accepts color names such
        /// as red.
        /// </summary>
        public static Color ParseColor(string colorString) =>
            new Color(unchecked((int)(Convert.ToUInt32(colorString.Substring(1), 16) | (colorString.Length == 7 ? 0xFF000000 : 0))));

        public static explicit operator int(Color color) => color._argb;

        public override string ToString() => "#" + ((uint)_argb).ToString("x8");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int? Tint { get; private set; }

        public void SetTint(int tintColor) { Tint = tintColor; }
    }
}

namespace Android.Text
{
    public interface ISpanned
    {
    }

    public static class Html
    {
        // the text of an HTML fragment, a link shown as "text <href>"
        public static ISpanned FromHtml(string source) =>
            new Spanned(Regex.Replace(Regex.Replace(source, "<a href=\"([^\"]*)\">(.*?)</a>", "$2 ($1)"), "<[^>]+>", "").Trim());

        internal class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string _text;

            public Spanned(string text) { _text = text; }

            public override string ToString() => _text;
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }
}

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        // host: the dialog on screen
        public static AlertDialog Showing { get; private set; }

        public string Title { get; private set; }
        public string[] Items { get; private set; }
        private EventHandler<DialogClickEventArgs> _handler;

        public void Show() { Showing = this; }

        // host: the user taps item `which`, and the dialog closes
        public void Choose(int which)
        {
            Showing = null;
            _handler?.Invoke(this, new DialogClickEventArgs(which));
        }

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog._handler = handler;
                return this;
            }

            /// <summary>
            /// Returns the same dialog on every call, where Android builds a new one each time.
            /// </summary>
            public AlertDialog Create() => _dialog;
        }
    }
}

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public FragmentActivity Activity { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;

        internal FragmentManager(FragmentActivity activity) { _activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(_activity);
    }

    // commits at once, as CommitNow does
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly List<Action> _ops = new List<Action>();

        internal FragmentTransaction(FragmentActivity activity) { _activity = activity; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _ops.Add(() =>
            {
                var container = _activity.FindViewById<View>(containerViewId);
                fragment.Activity = _activity;
                fragment.OnCreate(null);
                var view = fragment.OnCreateView(_activity.LayoutInflater, (ViewGroup)container, null);
                container.Children.Clear();
                container.Children.Add(view);
            });
            return this;
        }

        /// <summary>
        /// Always returns 0, where Android returns a negative number when the transaction was not
        /// added to the back stack.
        /// </summary>
        public int Commit()
        {
            _ops.ForEach(op => op());
            return 0;
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class BottomNavigationView : Android.Widget.FrameLayout
    {
        public List<Android.Views.IMenuItem> Menu { get; } = new List<Android.Views.IMenuItem>();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        // host: the user taps the menu item
        public void Select(int itemId) =>
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(Menu.First(i => i.ItemId == itemId)));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(Android.Views.IMenuItem item) { Item = item; }

            public Android.Views.IMenuItem Item { get; }
        }

        internal class MenuItem : Android.Views.IMenuItem
        {
            public MenuItem(int itemId, string title)
            {
                ItemId = itemId;
                Title = title;
            }

            public int ItemId { get; }
            public string Title { get; }
        }
    }
}
