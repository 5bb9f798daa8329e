/*
 * Re-encodes an image as JPEG at quality 40. If that output still exceeds 1,000,000 bytes, it
 * encodes again from the same decoded bitmap at quality 20. The returned bytes can still be over
 * the limit.
 */
using System.IO;
using Android.Graphics;
using Android.Media;
using FacilityManager.Droid;
using FacilityManager.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FileCompression_Droid))]
namespace FacilityManager.Droid
{
  public class FileCompression_Droid : IFileCompression
  {

    public byte[] CompressFile(byte[] file)
    {
      BitmapFactory.Options options = new BitmapFactory.Options();
      options.InMutable = true;
      options.InJustDecodeBounds = false;
      Bitmap bitmap = BitmapFactory.DecodeByteArray(file, 0, file.Length, options);
      MemoryStream stream = new MemoryStream();
      bitmap.Compress(Bitmap.CompressFormat.Jpeg, 40, stream);

      if (stream.ToArray().Length > 1000000)
      {
        stream = new MemoryStream();
        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 20, stream);
      }

      return stream.ToArray();
    }
  }
}
