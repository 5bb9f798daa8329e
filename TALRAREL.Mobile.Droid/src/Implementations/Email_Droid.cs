/*
 * Writes a log text to a file on external storage and opens a chooser so the user can send it as
 * an email attachment. It returns false without writing when either storage permission is missing.
 * Otherwise it returns true, and any exception is rethrown to the caller.
 */
using System;
using System.IO;
using Android;
using Android.Content;
using Android.Media;
using AndroidX.Core.Content;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.Email_Droid))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class Email_Droid : IEmail
    {
        public bool SendLogs(string logs)
        {
            try
            {
                Intent emailIntent = new Intent(Intent.ActionSend);

                // Both the read and the write external storage permissions must already be
                // granted, since this method requests neither.
                if (ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity, Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted ||
                    ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity, Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    return false;
                }
                else
                {
                    Java.IO.File documentDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
                    // When no directory is returned, nothing is written or sent, yet the method
                    // still returns true.
                    if (documentDirectory != null)
                    {
                        string Logfilename = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "MobileAppLogs.log");
                        if (!System.IO.File.Exists(Logfilename))
                        {
                            var fsStream = new System.IO.FileStream(Logfilename, System.IO.FileMode.Create);
                            fsStream.Dispose();
                        }

                        // Append is false, so each call replaces the previous file contents with
                        // the given logs.
                        using (StreamWriter sw = new StreamWriter(Logfilename, false))
                        {
                            sw.Write(logs);
                        }

                        Java.IO.File javafile = new Java.IO.File(Logfilename);
                        // The false second argument makes the file readable by every app, not only
                        // the owner, so the receiving email app can open it.
                        javafile.SetReadable(true, false);
                        Android.Net.Uri fileuri = Android.Net.Uri.FromFile(javafile);

                        // The message/rfc822 type narrows the chooser to apps that handle email.
                        emailIntent.SetType("message/rfc822");
                        emailIntent.PutExtra(Intent.ExtraSubject, "Logs");
                        emailIntent.PutExtra(Intent.ExtraStream, fileuri);
                        
                        talrarelCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(emailIntent, "Send email"));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }
    }
}
