/*
 * Decodes an image file into a mutable bitmap, turns it upright from its EXIF orientation tag and
 * re-encodes it as JPEG bytes, trying a lower quality once if the first encode is too large.
 */
using System.IO;
using Android.Graphics;
using Android.Media;
using FacilityManager.Interfaces;

namespace FacilityManager.Droid.Utils
{
    public class DroidCompressImage : ICompressImage
    {
        /// <summary>
        /// Loads the file, turns it upright from the EXIF orientation, then returns a JPEG at
        /// quality 40, or 20 when over 1,000,000 bytes.
        /// </summary>
        public byte[] CompressImage(string FilePath)
        {

            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InMutable = true;
            options.InJustDecodeBounds = false;
            Bitmap bitmap = BitmapFactory.DecodeFile(FilePath, options);

            int rotateValue = 0;
            var exif = new ExifInterface(FilePath);
            // A missing tag reads as Normal; mirrored or transposed orientations also leave
            // rotateValue at 0.
            var rotation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

            if (rotation == (int)Orientation.Rotate90)
                rotateValue = 90;
            else if (rotation == (int)Orientation.Rotate180)
                rotateValue = 180;
            else if (rotation == (int)Orientation.Rotate270)
                rotateValue = 270;

            // For example, Rotate90 gives 90; the rotated copy swaps width and height.
            if (rotateValue > 0)
            {
                var matrix = new Matrix();
                matrix.PostRotate(rotateValue);
                // The unrotated bitmap is replaced here without being recycled.
                bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            }


            MemoryStream stream = new MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 40, stream);

            // For example, a 1,200,000-byte quality-40 result triggers one quality-20 encode,
            // which is returned even if still over the limit.
            if (stream.ToArray().Length > 1000000)
            {
                // A new stream is needed because Compress appends, so the quality-40 bytes would
                // stay in front.
                stream = new MemoryStream();
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 20, stream);
            }

            return stream.ToArray();


        }
    }


}
