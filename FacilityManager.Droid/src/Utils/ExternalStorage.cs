/*
 * Returns a "temp" folder under the app's external files directory, creating it and any missing
 * parent folders on first use.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.IO;

namespace FacilityManager.Droid.Utils
{
  public class ExternalStorage
  {
    public static File GetFMExternalStorageDirectory(Context context)
    {
      var dir = new File(context.GetExternalFilesDir(null), "/temp");

      if (!dir.Exists())
      {
        dir.Mkdirs();
      }

      return dir;
    }
  }
}
