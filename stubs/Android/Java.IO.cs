// Stand-in for the Android host (Mono.Android), namespace Java.IO: files and output streams, handed on to
// System.IO. Temp files go to the app's cache folder, as java.io.tmpdir does on Android.
using System;
using System.IO;
using Android.Host;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string pathname)
        {
            if (pathname == null)
                throw new ArgumentNullException(nameof(pathname));
            path = Normalize(pathname);
        }

        public File(File parent, string child)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            path = parent == null ? Normalize(child) : Resolve(parent.path, Normalize(child));
        }

        public File(string parent, string child) : this(parent == null ? null : new File(parent), child)
        {
        }

        public static string Separator => "/";

        /// <summary>
        /// The path as given, with repeated and trailing separators removed.
        /// </summary>
        public string Path => path;

        public string AbsolutePath => System.IO.Path.IsPathRooted(path) ? path : Resolve(Directory.GetCurrentDirectory(), path);

        public string Name => path.Substring(path.LastIndexOf('/') + 1);

        public bool Exists()
        {
            return System.IO.File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// True only when the folder was created by this call.
        /// </summary>
        public bool Mkdirs()
        {
            if (Exists())
                return false;
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
                else if (Directory.Exists(path))
                    Directory.Delete(path);
                else
                    return false;
                return true;
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Readable by everyone (ownerOnly false) or by the owner only; false when the file is
        /// missing or its mode can't be changed.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!Exists())
                return false;
            if (OperatingSystem.IsWindows())
                return readable;
            try
            {
                var mode = System.IO.File.GetUnixFileMode(path);
                var bits = ownerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
                System.IO.File.SetUnixFileMode(path, readable ? mode | bits : mode & ~bits);
                return true;
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is PlatformNotSupportedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates an empty file named prefix + a random number + suffix (".tmp" when null) in the
        /// app's cache folder.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix)
        {
            // A null prefix throws ArgumentException here, where Java throws NullPointerException.
            if (prefix == null || prefix.Length < 3)
                throw new ArgumentException("Prefix string too short");
            var folder = AndroidHost.CacheDirectory;
            while (true)
            {
                var name = prefix + ((long)Random.Shared.NextInt64(long.MaxValue)).ToString() + (suffix ?? ".tmp");
                var file = System.IO.Path.Combine(folder, name);
                try
                {
                    // CreateNew fails when the name is taken, and the loop then tries another
                    // number. Any other failure leaves as a System.IO exception, where Java's
                    // method throws java.io.IOException.
                    using (new FileStream(file, FileMode.CreateNew))
                    {
                    }
                    return new File(file);
                }
                catch (System.IO.IOException) when (System.IO.File.Exists(file))
                {
                }
            }
        }

        public override string ToString()
        {
            return path;
        }

        private static string Normalize(string p)
        {
            var chars = new System.Text.StringBuilder(p.Length);
            foreach (var c in p)
            {
                if (c == '/' && chars.Length > 0 && chars[chars.Length - 1] == '/')
                    continue;
                chars.Append(c);
            }
            if (chars.Length > 1 && chars[chars.Length - 1] == '/')
                chars.Length--;
            return chars.ToString();
        }

        private static string Resolve(string parent, string child)
        {
            if (child.Length == 0)
                return parent;
            if (parent.Length == 0)
                return child;
            if (parent == "/")
                return child.StartsWith("/") ? child : "/" + child;
            return child.StartsWith("/") ? parent + child : parent + "/" + child;
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private FileStream stream;

        /// <summary>
        /// A null file reaches FileStream as a null name, and the ArgumentException it raises
        /// becomes FileNotFoundException below; Java throws NullPointerException instead.
        /// </summary>
        public FileOutputStream(File file) : this(file?.Path)
        {
        }

        public FileOutputStream(string name)
        {
            try
            {
                stream = new FileStream(name, FileMode.Create, FileAccess.Write);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                throw new FileNotFoundException(name + ": " + ex.Message);
            }
        }

        public void Write(byte[] b)
        {
            Write(b, 0, b.Length);
        }

        /// <summary>
        /// Bad offsets or lengths raise .NET argument exceptions from FileStream, not the
        /// IndexOutOfBoundsException that Java throws.
        /// </summary>
        public void Write(byte[] b, int off, int len)
        {
            if (stream == null)
                throw new IOException("Stream Closed");
            stream.Write(b, off, len);
        }

        public void Flush()
        {
            stream?.Flush();
        }

        public void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }
    }

    public class IOException : Java.Lang.Throwable
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
