// Stand-in for the Xamarin.Forms Android platform: the platform services that Forms.Init gives Xamarin.Forms
// (Device.PlatformServices): main-thread dispatch and timers on the device's main thread, the loaded
// assemblies (renderer and DependencyService registrations), named font sizes as on Android, hashing,
// web streams, isolated storage in the app's folder, and native sizes for layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly Context context;
        private readonly DeviceLooper looper;

        public AndroidPlatformServices(Context context, DeviceLooper looper)
        {
            this.context = context;
            this.looper = looper;
        }

        /// <summary>
        /// The context of the last Forms.Init.
        /// </summary>
        private Context Context => Forms.Context ?? context;

        public bool IsInvokeRequired => !looper.IsCurrentThread;

        /// <summary>
        /// Always Light here; Xamarin.Forms on Android reads the night-mode bits of the
        /// configuration and gives Dark, Light or Unspecified.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            looper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new DeviceTicker(looper);
        }

        /// <summary>
        /// The loaded assemblies, after loading every assembly they reference that the app ships
        /// (framework assemblies left out), as an Android app has them all loaded.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().ToList();
            var names = new HashSet<string>(loaded.Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<Assembly>(loaded);
            while (pending.Count > 0)
            {
                Assembly assembly = pending.Dequeue();
                if (assembly.IsDynamic || IsFrameworkAssembly(assembly.GetName().Name))
                    continue;
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (IsFrameworkAssembly(reference.Name) || !names.Add(reference.Name))
                        continue;
                    try
                    {
                        Assembly referenced = Assembly.Load(reference);
                        loaded.Add(referenced);
                        pending.Enqueue(referenced);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        private static bool IsFrameworkAssembly(string name)
        {
            return name == null || name == "mscorlib" || name == "netstandard"
                || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal);
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>
        /// Android's sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Button).IsAssignableFrom(targetElementType))
                        return 14;
                    if (typeof(Label).IsAssignableFrom(targetElementType))
                        return 14;
                    if (typeof(Editor).IsAssignableFrom(targetElementType) || typeof(Entry).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return useOldSizes ? 18 : 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>
        /// Android's named system colours are not part of this host.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return Platform.GetNativeSize(view, widthConstraint, heightConstraint);
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            // Returns null without logging; Xamarin.Forms on Android logs a warning with the URI
            // and status code first.
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppIsolatedStorage(Context.FilesDir.AbsolutePath);
        }

        /// <summary>
        /// Opens the URI in another app, as Device.OpenUri does on Android.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse(uri.AbsoluteUri));
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            Context.StartActivity(intent);
        }

        public void QuitApplication()
        {
            Log.Warning(nameof(AndroidPlatformServices), "Platform doesn't implement QuitApp");
        }

        /// <summary>
        /// Calls back on the main thread after the interval, again and again while the callback
        /// returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long delay = Math.Max(0, (long)interval.TotalMilliseconds);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                looper.Post(() =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                });
            });
            timer.Change(delay, Timeout.Infinite);
        }

        /// <summary>
        /// Isolated storage: a folder of the app.
        /// </summary>
        private sealed class AppIsolatedStorage : IIsolatedStorageFile
        {
            private readonly string root;

            public AppIsolatedStorage(string root)
            {
                this.root = root;
            }

            private string Full(string path)
            {
                return Path.Combine(root, path.TrimStart('/', '\\'));
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }
}
