// Stand-in for Java.IO of Mono.Android: File, FileWriter and IOException over the host's file system.
using System.IO;

namespace Java.IO
{
    public class IOException : Java.Lang.RuntimeException
    {
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        public File(string path) { Path = path; }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        /// <summary>
        /// Always true and creates parents, whereas Java's mkdir makes one level and returns false
        /// if it exists.
        /// </summary>
        public bool Mkdir() { Directory.CreateDirectory(Path); return true; }
        public override string ToString() => Path;
    }

    public class FileWriter
    {
        private readonly StreamWriter _writer;

        public FileWriter(string path) { _writer = new StreamWriter(path); }

        public FileWriter Append(string s) { _writer.Write(s); return this; }

        public void Close() => _writer.Close();
    }
}
