/*
 * TakePicture points the camera at a fixed temporary JPEG under an app-named pictures folder
 * through a FileProvider URI, starts the camera activity and returns a task held in a static
 * field. OnResult completes that task from the activity result. For camera shots it rotates the
 * file to match EXIF orientation, stamps the location and time onto the image, compresses it when
 * it is over 1,000,000 bytes and returns it as base64 under a new GUID file name. For gallery
 * picks it returns the raw bytes of the chosen URI. The private helpers map content and document
 * URIs to file-system paths.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using FacilityManager.Droid;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
using FacilityManager.Droid.Utils;
using Plugin.CurrentActivity;
using Platform = Xamarin.Essentials.Platform;
using Stream = System.IO.Stream;
using Location = Xamarin.Essentials.Location;
using TALRAREL.Mobile.BaseApp;

[assembly: Xamarin.Forms.Dependency(typeof(FMCameraProvider_Droid))]
namespace FacilityManager.Droid
{
  public class FMCameraProvider_Droid : IFMCameraProvider
  {
    /// <summary>
    /// Static so that OnResult can complete the task created by TakePicture. Only one capture can
    /// be pending, and each TakePicture replaces the previous source.
    /// </summary>
    private static TaskCompletionSource<FMCameraResult> taskCompletionSource;

    /// <summary>
    /// Every capture writes to this same name, so each photo replaces the previous one in that
    /// folder.
    /// </summary>
    private const string TEMP_NEW_FILE_NAME = "FMTempNewFile.jpg";

    public Task<FMCameraResult> TakePicture()
    {

      Java.IO.File filePath = null;
      // From KitKat the app-specific external pictures directory is used; older versions use the
      // shared public pictures directory. Both get a subfolder named after the app.
      if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
      {
        filePath = new Java.IO.File(CrossCurrentActivity.Current.Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures), talrarelConfigurations.AppName);
  
      }
      else
      {
        filePath = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), talrarelConfigurations.AppName);
      }
   
        if (!filePath.Exists())
        {
          filePath.Mkdirs();
        };

        var photo = new Java.IO.File(filePath, TEMP_NEW_FILE_NAME);

        // The authority is the package name plus ".fileprovider", and it must match a FileProvider
        // declared for the app, or GetUriForFile throws.
        Android.Net.Uri outputUri = FileProvider.GetUriForFile(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.PackageName + ".fileprovider", photo);

        Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
        intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, outputUri);

        // From Lollipop the URI grant travels with the intent flags. Older versions instead grant
        // read and write on the URI to each activity that can handle the capture intent.
        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
        {
          intent.SetFlags(ActivityFlags.GrantReadUriPermission);
          intent.SetFlags(ActivityFlags.GrantWriteUriPermission);
        }
        else
        {
          var resInfoList = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
          foreach (var resolveInfo in resInfoList)
          {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GrantUriPermission(resolveInfo.ActivityInfo.PackageName, outputUri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
          }
        }

        // The CameraImage request code is what later sends OnResult into the stamping branch.
        Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, (int)ActivityRequestCodeEnum.CameraImage);
   

      // The task is created only after the camera activity has been started, and OnResult expects
      // it to exist.
      taskCompletionSource = new TaskCompletionSource<FMCameraResult>();
      return taskCompletionSource.Task;
    }

    public static async void OnResult(int requestCode, Result resultCode, Intent data)
    {
      // A cancelled capture completes with null, and any other non-OK result completes with an
      // exception.
      if (resultCode == Result.Canceled)
      {
        taskCompletionSource.TrySetResult(null);
        return;
      }

      if (resultCode != Result.Ok)
      {
        taskCompletionSource.TrySetException(new Exception("Unexpected error"));
        return;
      }

      string filePath;

      // Rebuilds the same path that TakePicture used: {0} is the directory, {3} the separator, {1}
      // the app name and {2} the temp file name, giving for example dir/AppName/FMTempNewFile.jpg.
      if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
      {
        filePath = string.Format("{0}{3}{1}{3}{2}", CrossCurrentActivity.Current.Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).Path, talrarelConfigurations.AppName, TEMP_NEW_FILE_NAME, Java.IO.File.Separator);
      }
      else
      {
        filePath = string.Format("{0}{3}{1}{3}{2}", Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).Path, talrarelConfigurations.AppName, TEMP_NEW_FILE_NAME, Java.IO.File.Separator);
      }


      var camerafile = new FMCameraResult();
      Guid guid = Guid.NewGuid();
      // The returned name is new on every call and independent of the temp file name on disk.
      camerafile.FileName = $"photo_{guid.ToString()}.jpg";
      FileStream fs = null;
      Bitmap bmpOriginal = null;
      Bitmap rotatedBitMap = null;
      try
            {
                BitmapFactory.Options options = new BitmapFactory.Options
                {
                    InMutable = true,
                    InJustDecodeBounds = false
                };
                bmpOriginal = BitmapFactory.DecodeFile(filePath, options);


                // Only the three rotation EXIF values produce a rotation. Normal, undefined and
                // flipped values keep 0 and skip the rotation step.
                int rotateValue = 0;
                var exif = new ExifInterface(filePath);
                var rotation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);

                if (rotation == (int)Orientation.Rotate90)
                    rotateValue = 90;
                else if (rotation == (int)Orientation.Rotate180)
                    rotateValue = 180;
                else if (rotation == (int)Orientation.Rotate270)
                    rotateValue = 270;

                // Only when a rotation is needed is the rotated bitmap written back over the temp
                // file at quality 100, so the stamping step below decodes an upright image. Any
                // exception here is swallowed, and the file stays as captured.
                if (rotateValue > 0)
                {
                    var matrix = new Matrix();
                    matrix.PostRotate(rotateValue);
                    rotatedBitMap = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);

                fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                rotatedBitMap.Compress(Bitmap.CompressFormat.Jpeg, 100, fs);
              }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Both bitmaps are recycled and the stream is closed whether or not the rotation
                // succeeded. bmpOriginal is decoded again afresh further down.
                if (bmpOriginal != null)
                {
                    bmpOriginal.Recycle();
                }

                if (rotatedBitMap != null)
                {
                    rotatedBitMap.Recycle();
                }

                if (fs != null)
                    fs.Close();
            }


      if (requestCode == (int)ActivityRequestCodeEnum.CameraImage)
      {
        string location = "";
        // Location is looked up only when GPS permission is already granted. Any failure or a null
        // fix leaves it empty, so the stamp then shows only the time.
        if (new Permissions_Droid().CheckPermissionStatus(FMPermissionsEnum.GPS))
        {
          try
          {
            var request = new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.Best);
            Location l = await Xamarin.Essentials.Geolocation.GetLocationAsync(request);
            if (l != null)
            {
              // Six decimals with a trailing space; for example 12.3456789, 45.1 becomes
              // "12.345679, 45.100000 ".
              location = $"{l.Latitude:0.000000}, {l.Longitude:0.000000} ";
            }
          }
          catch (Exception)
          {
          }
        }
        DateTime time = DateTime.Now;
        // For example "12.345679, 45.100000 [date time]". The date and time formats follow the
        // current culture.
        string stampText = location + "[" + time.ToShortDateString() + " " + time.ToLongTimeString() + "]";
        bmpOriginal = BitmapFactory.DecodeFile(filePath, new BitmapFactory.Options { InMutable = true, InJustDecodeBounds = false });
        if (bmpOriginal == null)
        {
          taskCompletionSource.TrySetException(new Exception("Unexpected error"));
          return;
        }
        Canvas canvas = new Canvas(bmpOriginal);

        Paint mPaint = new Paint();
        mPaint.AntiAlias = true;
        mPaint.Dither = true;
        mPaint.FilterBitmap = true;

        canvas.DrawBitmap(bmpOriginal, 0, 0, mPaint);

        Paint txtPaint = new Paint();
        txtPaint.AntiAlias = true;
        // Blue 20-pixel text is drawn over a white box with alpha 75 of 255, which keeps it
        // readable on any photo.
        txtPaint.Color = new Color(39, 92, 146);
        txtPaint.TextSize = 20;
        txtPaint.TextAlign = Android.Graphics.Paint.Align.Left;
        Android.Graphics.Rect textRect = new Android.Graphics.Rect();
        txtPaint.GetTextBounds(stampText, 0, stampText.Length, textRect);

        Paint cornerPaint = new Paint();
        cornerPaint.Color = new Color(255, 255, 255);
        cornerPaint.Alpha = 75;
        cornerPaint.AntiAlias = true;
        // With text height h=20, text right edge 300 and image height 1000, the box spans x 18 to
        // 322 and y 960 to 984. The text baseline sits at x 20, y 980, so the box covers the text
        // near the bottom-left corner.
        RectF rect = new RectF(textRect.Height() - 2, bmpOriginal.Height - 2 * textRect.Height(), textRect.Height() + textRect.Right + 2, bmpOriginal.Height - textRect.Height() + 4);

        canvas.DrawRoundRect(rect, 4, 4, cornerPaint);
        canvas.DrawText(stampText, textRect.Height(), bmpOriginal.Height - textRect.Height(), txtPaint);

        using (MemoryStream stream = new MemoryStream())
        {
          bmpOriginal.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
          byte[] image = stream.ToArray();

          // Encoded images over 1,000,000 bytes are re-encoded at a lower JPEG quality by
          // FileCompression_Droid before the base64 conversion.
          if (image.Length > 1000000)
          {
            FileCompression_Droid compressFile = new FileCompression_Droid();
            image = compressFile.CompressFile(image);
          }
          camerafile.base64data = Convert.ToBase64String(image);
        }
      }
      // Gallery picks copy the bytes behind the returned content URI unchanged, without rotation
      // or stamping, and apply only the same size threshold.
      if (requestCode == (int)ActivityRequestCodeEnum.GalleryImage)
      {
        using (Stream stream = CrossCurrentActivity.Current.Activity.ContentResolver.OpenInputStream(data.Data))
        {
          using (MemoryStream memoryStream = new MemoryStream())
          {
            stream.CopyTo(memoryStream);
            byte[] image = memoryStream.ToArray();

            if (image.Length > 1000000)
            {
              FileCompression_Droid compressFile = new FileCompression_Droid();
              image = compressFile.CompressFile(image);
            }
            camerafile.base64data = Convert.ToBase64String(image);
          }
        }
      }

      // If the request code matches neither branch, the result carries a file name but no base64
      // data.
      taskCompletionSource.TrySetResult(camerafile);
    }



    /// <summary>
    /// Opens a local file path through the content resolver as a file URI and returns its bytes as
    /// base64, compressing first when they exceed 1,000,000 bytes.
    /// </summary>
    public string GetFileBase64String(string filePath)
    {
      string base64;
      using (Stream stream = CrossCurrentActivity.Current.Activity.ContentResolver.OpenInputStream(Android.Net.Uri.FromFile(new Java.IO.File(filePath))))
      {
        using (MemoryStream memoryStream = new MemoryStream())
        {
          stream.CopyTo(memoryStream);
          byte[] image = memoryStream.ToArray();

          if (image.Length > 1000000)
          {
            FileCompression_Droid compressFile = new FileCompression_Droid();
            image = compressFile.CompressFile(image);
          }
          base64 = Convert.ToBase64String(image);
        }
        stream.Close();
      }
      return base64;
    }

    /// <summary>
    /// Resolves a URI to a file path. A primary external-storage document "primary:DCIM/a.jpg"
    /// becomes the storage root plus "/DCIM/a.jpg". A downloads ID is looked up in public
    /// downloads, and a media ID such as "image:42" is queried in Images with _id 42. A Google
    /// Photos URI yields its last segment, and a file URI yields its path. Anything else, including
    /// non-primary storage volumes, yields null.
    /// </summary>
    private static string GetActualPathFromFile(Android.Net.Uri uri)
    {
      bool isKitKat = Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
      var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
      if (isKitKat && Android.Provider.DocumentsContract.IsDocumentUri(activity, uri))
      {

        if (IsExternalStorageDocument(uri))
        {
          var docId = Android.Provider.DocumentsContract.GetDocumentId(uri);
          var split = docId.Split(':');
          var type = split[0];

          if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
          {
            return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
          }
        }
        else if (IsDownloadsDocument(uri))
        {

          var id = Android.Provider.DocumentsContract.GetDocumentId(uri);
          // long.Parse throws when the downloads document ID is not purely numeric.
          var contentUri = Android.Content.ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), long.Parse(id));

          return GetDataColumn(activity, contentUri, null, null);
        }
        else if (IsMediaDocument(uri))
        {
          var docId = Android.Provider.DocumentsContract.GetDocumentId(uri);
          var split = docId.Split(':');
          var type = split[0];

          Android.Net.Uri contentUri = null;
          if ("image".Equals(type))
            contentUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
          else if ("video".Equals(type))
            contentUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
          else if ("audio".Equals(type))
            contentUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;

          var selection = "_id=?";
          var selectionArgs = new string[] { split[1] };

          return GetDataColumn(activity, contentUri, selection, selectionArgs);
        }
      }
      else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
      {

        if (IsGooglePhotosUri(uri))
          return uri.LastPathSegment;

        return GetDataColumn(activity, uri, null, null);
      }
      // File
      else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
      {
        return uri.Path;
      }

      return null;
    }

    /// <summary>
    /// Queries only the _data column and returns the first row's value, or null when there is no
    /// cursor or no rows. The cursor is closed even when the query or the column lookup throws, and
    /// the exception still propagates.
    /// </summary>
    private static string GetDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
    {
      Android.Database.ICursor cursor = null;
      var column = "_data";
      var projection = new string[] { column };

      try
      {
        cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
        if (cursor != null && cursor.MoveToFirst())
        {
          var columnIndex = cursor.GetColumnIndexOrThrow(column);
          return cursor.GetString(columnIndex);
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
    /// These authority checks are exact, case-sensitive string comparisons against known provider
    /// names.
    /// </summary>
    private static bool IsExternalStorageDocument(Android.Net.Uri uri)
    {
      return "com.android.externalstorage.documents".Equals(uri.Authority);
    }

    private static bool IsDownloadsDocument(Android.Net.Uri uri)
    {
      return "com.android.providers.downloads.documents".Equals(uri.Authority);
    }

    private static bool IsMediaDocument(Android.Net.Uri uri)
    {
      return "com.android.providers.media.documents".Equals(uri.Authority);
    }

    private static bool IsGooglePhotosUri(Android.Net.Uri uri)
    {
      return "com.google.android.apps.photos.content".Equals(uri.Authority);
    }
  }
}
