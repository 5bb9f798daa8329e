/*
 * Android implementation of the shared file-system interface, registered with the Xamarin.Forms
 * DependencyService so shared code can resolve it. Most methods wrap one System.IO call in
 * try/catch. On an exception they log its message, tagged with the method's source name, through
 * the database logger, and return a sentinel (false, null or an empty string) instead of throwing.
 * SaveFile and OpenFile work as a pair: SaveFile writes bytes into the app's personal folder and
 * returns the full path, which OpenFile can then launch in an external viewer and announce with a
 * notification. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.FileSystem_Droid))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class FileSystem_Droid : IFileSystem
    {
        /// <summary>
        /// Resolves the per-app personal folder and returns null if the lookup throws, so callers
        /// must check the result before combining paths with it.
        /// </summary>
        public string GetApplicationFileDirectory()
        {
            string filepath = null;
            try
            {
                filepath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: GetApplicationFileDirectory.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
            return filepath;
        }

        /// <summary>
        /// Writes text to dir/filename and overwrites any existing content, because the append flag
        /// is false. The directory is not created here, so a missing directory makes this log and
        /// return false.
        /// </summary>
        public bool SaveText(string filename, string dir, string text)
        {
            try
            {
                var targetFile = Path.Combine(dir, filename);
                using (var streamWriter = new StreamWriter(targetFile, false))
                {
                    streamWriter.Write(text);
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: SaveText.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }

            return true;

        }


        /// <summary>
        /// Reads the whole file as one string; the false argument turns off byte-order-mark
        /// detection. Returns null when the file is missing or unreadable.
        /// </summary>
        public string LoadText(string filename, string dir)
        {
            string text = null;
            try
            {
                var filePath = Path.Combine(dir, filename);
                using (var streamReader = new StreamReader(filePath, false))
                {
                    text = streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: LoadText.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
            }

            return text;
        }


        /// <summary>
        /// Takes one full path, unlike SaveText and LoadText, which take a file name and a
        /// directory separately.
        /// </summary>
        public bool FileExists(string file)
        {
            try
            {
                return File.Exists(file);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: FileExists.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }
        }

        /// <summary>
        /// File.Move throws if newFile already exists, so in that case this logs and returns false
        /// rather than replacing the target.
        /// </summary>
        public bool RenameFile(string oldFile, string newFile)
        {
            try
            {
                File.Move(oldFile, newFile);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: RenameFile.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }

            return true;

        }

        public bool CopyFile(string fileName, string fromDirPath, string toDirPath)
        {
            return true;
        }

        /// <summary>
        /// A path that does not exist counts as success, so deleting the same file twice returns
        /// true both times; false only means File.Delete itself threw.
        /// </summary>
        public bool DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: DeleteFile.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always writes into the personal folder, e.g. Name "report.pdf" becomes
        /// "&lt;personal&gt;/report.pdf". Returns that full path on success and an empty string on
        /// every failure path, never null.
        /// </summary>
        public string SaveFile(byte[] bytes, string Name)
        {

            try
            {
                string directoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                // Re-checks after CreateDirectory so the write is only attempted once the folder
                // is confirmed to exist.
                bool directoryExists = System.IO.Directory.Exists(directoryPath);
                if (!directoryExists)
                {
                    System.IO.Directory.CreateDirectory(directoryPath);

                    directoryExists = System.IO.Directory.Exists(directoryPath);
                }

                if (directoryExists)
                {
                    var filePath = System.IO.Path.Combine(directoryPath, Name);

                    // Removes any earlier file of the same name first; a failure here is logged
                    // inside DeleteFile and the write still goes ahead.
                    DeleteFile(filePath);

                    System.IO.File.WriteAllBytes(filePath, bytes);

                    // Confirms the file is on disk before handing the path back to the caller.
                    if (System.IO.File.Exists(filePath))
                    {
                        return filePath;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }

            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: SaveFile.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);

                return "";
            }


        }


        /// <summary>
        /// Opens a local file in another app and posts a notification that reopens it. A blank or
        /// missing path only shows a toast and returns. If starting the activity fails, a toast is
        /// shown but the notification is still built with the same intent.
        /// </summary>
        public void OpenFile(string fileToOpen)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileToOpen) || !File.Exists(fileToOpen))
                {
                    Toast toast = Toast.MakeText(Application.Context, "File does not exists.", ToastLength.Long);
                    toast.Show();
                    return;
                }

                Intent openFileIntent = new Intent(Intent.ActionView);
                try
                {
                    Java.IO.File file = new Java.IO.File(fileToOpen);
                    MimeTypeMap mime = MimeTypeMap.Singleton;
                    string type = mime.GetMimeTypeFromExtension(Path.GetExtension(fileToOpen).Replace(".", ""));
                    if (string.IsNullOrWhiteSpace(type))
                    {
                        type = "*/*";
                    }
                    Android.Net.Uri uri = Android.Net.Uri.FromFile(file);
                    openFileIntent.SetDataAndType(uri, type);
                    // This intent, flag included, is later wrapped in the notification's
                    // PendingIntent as well.
                    openFileIntent.SetFlags(ActivityFlags.NewTask);
                    talrarelCurrentActivity.Current.Activity.StartActivity(openFileIntent);
                }
                catch
                {
                    Toast toast = Toast.MakeText(Application.Context, "Cannot open file.", ToastLength.Long);
                    toast.Show();
                }

                // OneShot lets the notification's intent fire only once, and Immutable keeps the
                // receiving side from altering it.
                PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, openFileIntent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                // Creating a channel whose id already exists does not add a second one, so
                // repeating this on every call still leaves a single channel.
                var channel = new NotificationChannel("Download_File", "DOWNLOAD_FILE", NotificationImportance.Default);

                var notificationManager = Application.Context.GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;

                notificationManager.CreateNotificationChannel(channel);

                var notification = new Notification.Builder(Application.Context, "Download_File")
                    .SetChannelId("Download_File")
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle("Download Complete.")
                    .SetContentText("Click here to open...")
                    .Build();

                // Uses the fixed id 0, so each new notification replaces the previous one instead
                // of stacking.
                notificationManager.Notify(0, notification);

            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: OpenFile.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);

            }
        }
        /// <summary>
        /// Builds a wildcard from the extension, e.g. ".pdf" becomes "*.pdf", and an empty
        /// extension gives "*", which matches every file. Returns full paths rather than bare
        /// names, or null if the call throws.
        /// </summary>
        public IEnumerable<string> GetFileNames(string dirPath, string extension)
        {
            try
            {
                return Directory.EnumerateFiles(dirPath, "*" + extension);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: GetFileNames.",
                    talrarelDatabaseLogging.talrarelLogType.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Returns the public Downloads folder path, an empty string when Android gives no folder,
        /// and null when the lookup throws, so callers must handle both cases.
        /// </summary>
        public string GetExternalDirectoryPath()
        {
            try
            {
                Java.IO.File file = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                if (file != null)
                {
                    return file.AbsolutePath;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: GetExternalStoragePath.",
                talrarelDatabaseLogging.talrarelLogType.ERROR);
                return null;
            }

        }

        /// <summary>
        /// Unlike the other methods, this lets exceptions such as a missing file reach the caller,
        /// and they are not logged.
        /// </summary>
        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public string GetBaseUrl()
        {
            return "file:///android_asset/";
        }

    }

}
