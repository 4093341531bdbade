// Stand-in for the Java interop types of Mono.Android (Java.Lang.Object, Java.IO.File): plain .NET objects and files.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    /// <summary>Base of the Android objects; here a plain disposable .NET object.</summary>
    public class Object : IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;

        public virtual void Dispose()
        {
        }
    }
}

namespace Java.Lang
{
    /// <summary>A Java string wrapped as an object (e.g. a task result).</summary>
    public sealed class String : Object
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;

        public static implicit operator string(String value) => value?._value;
    }
}

namespace Java.IO
{
    /// <summary>A path on the stand-in storage.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent.AbsolutePath, child)
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string CanonicalPath => AbsolutePath;

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);

        public File ParentFile => Parent == null ? null : new File(Parent);

        public bool IsDirectory => Directory.Exists(Path);

        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsDirectory || IsFile;

        public bool Mkdirs()
        {
            if (IsDirectory)
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        /// <summary>
        /// Unlike Java's mkdir, this also creates missing parents.
        /// </summary>
        public bool Mkdir() => Mkdirs();

        /// <summary>
        /// A non-empty directory throws IOException here, where Java's delete returns false.
        /// </summary>
        public bool Delete()
        {
            if (IsFile)
                System.IO.File.Delete(Path);
            else if (IsDirectory)
                Directory.Delete(Path);
            else
                return false;
            return true;
        }

        public long Length() => IsFile ? new FileInfo(Path).Length : 0;

        public File[] ListFiles() => IsDirectory
            ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray()
            : null;

        public override string ToString() => Path;
    }
}
