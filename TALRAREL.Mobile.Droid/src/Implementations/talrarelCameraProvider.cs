/*
 * Lets shared code pick a photo from the gallery or take a new one, each returned as a Task that
 * completes when the main activity reports its activity result. The constructor subscribes to that
 * activity's ActivityResult event. Every start call replaces the shared TaskCompletionSource, so
 * only the most recent request can be completed. Request code 0 marks a camera capture, whose path
 * is the file chosen before launch. Request code 1 marks a gallery pick, whose URI is turned into
 * a file path through the documents, downloads and media providers.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;

using AndroidContent = Android.Content;
using AndroidNet = Android.Net;
using AndroidOS = Android.OS;
using AndroidProvider = Android.Provider;
using TALRAREL.Mobile.BaseApp;
using Xamarin.Forms;
using Android.Database;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.talrarelCameraProvider))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class talrarelCameraProvider : ICameraProvider
    {
        /// <summary>
        /// Replaced by each ShowGallery or TakePicture call and completed by OnActivityResult or
        /// Close; completing it with null means the request was cancelled.
        /// </summary>
        TaskCompletionSource<CameraResult> taskCompletionSource;
        talrarelMainActivity activity;
        /// <summary>
        /// Target file of the latest camera capture, read back when request code 0 returns.
        /// </summary>
        Java.IO.File file;
        AndroidContent.Intent intentGallery;
        AndroidContent.Intent intentImageCapture;
        public talrarelCameraProvider()
        {
            // The current activity must be a talrarelMainActivity when this provider is created,
            // or the cast throws.
            activity = (talrarelMainActivity)talrarelCurrentActivity.Current.Activity;
            activity.ActivityResult += OnActivityResult;
        }

        public Task<CameraResult> ShowGallery()
        {
            if (intentGallery == null)
            {
                intentGallery = new AndroidContent.Intent();
            }
            intentGallery.SetType("image/*");
            intentGallery.SetAction(AndroidContent.Intent.ActionGetContent);
            activity.StartActivityForResult(AndroidContent.Intent.CreateChooser(intentGallery, "Select photo"), 1);

            taskCompletionSource = new TaskCompletionSource<CameraResult>();
            return taskCompletionSource.Task;
        }

        public Task<CameraResult> TakePicture()
        {
            Java.IO.File directory = new Java.IO.File(AndroidOS.Environment.GetExternalStoragePublicDirectory(AndroidOS.Environment.DirectoryPictures), talrarelConfigurations.AppName);
            if (!directory.Exists())
                directory.Mkdirs();

            // A fresh GUID per capture, e.g. photo_<guid>.jpg, keeps earlier photos from being
            // overwritten.
            file = new Java.IO.File(directory, String.Format("photo_{0}.jpg", Guid.NewGuid()));

            if (intentImageCapture == null)
            {
                intentImageCapture = new AndroidContent.Intent(AndroidProvider.MediaStore.ActionImageCapture);
            }
            // The camera app writes the full image to this file URI, and the result intent itself
            // is not read for code 0.
            intentImageCapture.PutExtra(AndroidProvider.MediaStore.ExtraOutput, AndroidNet.Uri.FromFile(file));
            activity.StartActivityForResult(intentImageCapture, 0);

            taskCompletionSource = new TaskCompletionSource<CameraResult>();
            return taskCompletionSource.Task;
        }

        public void Close()
        {
            // The intent fields stay set once created, so this finishes a request code whenever
            // that kind of request was ever started.
            if (intentGallery != null)
                activity.FinishActivity(1);
            if (intentImageCapture != null)
                activity.FinishActivity(0);

            // TrySetResult leaves an already completed task unchanged, so closing after a result
            // has arrived does not alter that result.
            taskCompletionSource.TrySetResult(null);
        }

        void OnActivityResult(object sender, ActivityResultEventArgs e)
        {
            // Cancelled gives a null result and any other non-OK code fails the task, so the
            // request-code check below only runs for OK results.
            if (e.ResultCode == Result.Canceled)
            {
                taskCompletionSource.TrySetResult(null);
                return;
            }
            else if (e.ResultCode != Result.Ok)
            {
                taskCompletionSource.TrySetException(new Exception("Unexpected error"));
                return;
            }

            if (e.RequestCode == 0 || e.RequestCode == 1)
            {
                if (e.ResultCode == Result.Ok)
                {
                    string sPath = "";
                    CameraResult result = new CameraResult();
                    if (e.RequestCode == 0)
                    {
                        if (file != null)
                            sPath = file.Path;
                    }
                    else if (e.RequestCode == 1)
                    {
                        sPath = GetActualPathFromFile(e.Data.Data);
                    }
                    // When the gallery URI cannot be resolved, sPath may be null and is passed on
                    // as is.
                    result.Picture = ImageSource.FromFile(sPath);
                    result.FilePath = sPath;

                    taskCompletionSource.TrySetResult(result);
                }
            }
        }

        /// <summary>
        /// Maps a content or file URI to a file-system path. It returns null when no branch
        /// applies, such as a non-primary storage volume or an unknown scheme.
        /// </summary>
        string GetActualPathFromFile(AndroidNet.Uri uri)
        {
            bool isKitKat = AndroidOS.Build.VERSION.SdkInt >= AndroidOS.BuildVersionCodes.Kitkat;
            AndroidContent.Context context = talrarelCurrentActivity.Current.Activity;
            if (isKitKat && AndroidProvider.DocumentsContract.IsDocumentUri(context, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    string docId = AndroidProvider.DocumentsContract.GetDocumentId(uri);
                    // Document IDs here take the form volume:relative path, e.g.
                    // primary:DCIM/a.jpg becomes the external storage path plus /DCIM/a.jpg.
                    string[] split = docId.Split(':');
                    string type = split[0];

                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        return AndroidOS.Environment.ExternalStorageDirectory + "/" + split[1];

                    }
                }
                else if (IsDownloadsDocument(uri))
                {

                    string id = AndroidProvider.DocumentsContract.GetDocumentId(uri);
                    // An ID such as raw:/storage/emulated/0/Download/x.jpg already holds the path,
                    // so the four-character prefix is cut off.
                    if (id.StartsWith("raw:", StringComparison.Ordinal))
                        return id.Substring(4);
                    long numericId;
                    if (!long.TryParse(id, out numericId))
                        return GetDataColumn(context, uri, null, null);
                    AndroidNet.Uri contentUri = AndroidContent.ContentUris.WithAppendedId(
                        AndroidNet.Uri.Parse("content://downloads/public_downloads"), numericId);

                    return GetDataColumn(context, contentUri, null, null);
                }
                else if (IsMediaDocument(uri))
                {
                    // An ID like image:42 selects the Images table and queries the row with _id
                    // 42. A type other than image, video or audio leaves contentUri null.
                    string docId = AndroidProvider.DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];

                    AndroidNet.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = AndroidProvider.MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = AndroidProvider.MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = AndroidProvider.MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    string[] selectionArgs = new string[] { split[1] };

                    return GetDataColumn(context, contentUri, selection,
                             selectionArgs);
                }
            }
            else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {

                // For these URIs the last path segment is returned in place of a queried path.
                if (IsGooglePhotosUri(uri))
                    return uri.LastPathSegment;

                return GetDataColumn(context, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return uri.Path;
            }

            return null;
        }

        /// <summary>
        /// Queries only the _data column and returns its value from the first row. It returns null
        /// when the query gives no cursor or no rows, and the cursor is closed in every case.
        /// </summary>
        string GetDataColumn(AndroidContent.Context context, AndroidNet.Uri uri, string selection,
                string[] selectionArgs)
        {

            ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs,
                        null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    // Throws if the provider's result has no _data column.
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /// <summary>
        /// This and the three checks below compare the URI authority with a fixed provider name by
        /// exact, case-sensitive match.
        /// </summary>
        bool IsExternalStorageDocument(AndroidNet.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        bool IsDownloadsDocument(AndroidNet.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        bool IsMediaDocument(AndroidNet.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        bool IsGooglePhotosUri(AndroidNet.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }
    }
}
