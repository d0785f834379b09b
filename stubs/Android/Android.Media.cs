// Stand-in for Android.Media.MediaScannerConnection and Android.Net.Uri of Mono.Android: a scan calls back once per path, one path after another.
using System.Threading.Tasks;
using Android.Content;

namespace Android.Media
{
    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>
        /// mimeTypes is ignored. Android reports a media content Uri; this stub reports a file Uri.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            Task.Run(() =>
            {
                foreach (var path in paths)
                    callback?.OnScanCompleted(path, Android.Net.Uri.Parse("file://" + path));
            });
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _s;

        private Uri(string s) { _s = s; }

        public static Uri Parse(string s) => new Uri(s);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => _s;
    }
}
