/*
 * Scales an image so that its longer side matches the requested size and keeps the aspect ratio,
 * then returns it PNG-encoded. Portrait images are fitted to the given height, while landscape and
 * square images are fitted to the given width.
 */
using System.IO;
using Android.Graphics;
using FacilityManager.Droid;
using FacilityManager.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ImageResizer_Droid))]
namespace FacilityManager.Droid
{
  public class ImageResizer_Droid : IImageResizer
  {
    public byte[] ResizeImage(byte[] imageData, float width, float height)
    {
      BitmapFactory.Options options = new BitmapFactory.Options();
      options.InPurgeable = true;

      // Load the original image
      Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

      float resizeHeight = 0, resizeWidth = 0;
      int originalHeight = originalImage.Height;
      int originalWidth = originalImage.Width;

      // Determine the longest side and resize appropriately 
      if (originalHeight > originalWidth)
      {
        resizeHeight = height;
        // For example, a 3000x4000 image with height 1000 gives a ratio of 4 and a width of 750. A
        // 4000x3000 image with width 800 gives a ratio of 5 and a height of 600. The other
        // requested dimension is ignored.
        float ratio = originalHeight / height;
        resizeWidth = originalWidth / ratio;
      }
      else
      {
        resizeWidth = width;
        float ratio = originalWidth / width;
        resizeHeight = originalHeight / ratio;
      }

      // Create the bitmap
      Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)resizeWidth, (int)resizeHeight, true);
      originalImage.Recycle();

      // Create an stream out of the manipulated image
      using (MemoryStream stream = new MemoryStream())
      {
        // PNG is lossless, so the quality argument has no effect on the output.
        resizedImage.Compress(Bitmap.CompressFormat.Png, 100, stream);
        resizedImage.Recycle();

        // Return the byte array
        return stream.ToArray();
      }
    }
  }
}
