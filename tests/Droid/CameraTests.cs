/*
 * Runs the Android camera provider end to end on the host. TakePicture starts a camera intent. The
 * test plays the camera by writing a JPEG to the intent's output URI and delivering an OK result
 * to the activity. It then decodes the returned base64 image. The size must be unchanged, with
 * many changed pixels in the bottom-left band and almost none in the top part.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.Host;
using FacilityManager.Droid;
using FacilityManager.Interfaces;
using FacilityManager.Tests.Support;
using Plugin.CurrentActivity;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace FacilityManager.Tests.Droid
{
    public class CameraTests
    {
        [Fact]
        public void CameraProvider_GivenThePhoto_ReturnsItStampedBottomLeft()
        {
            Platform.Init();
            // TakePicture launches its intent from the current activity, so one must be set before
            // the call.
            CrossCurrentActivity.Current.Activity = new MainActivity();
            var taking = DependencyService.Get<IFMCameraProvider>().TakePicture();

            // The camera writes the photo where the intent asks, and the activity gets the result (as the device's photo command).
            StartedActivity camera = AndroidHost.StartedActivities.Last();
            // The photo file belongs at the URI the intent passes as its output extra.
            var output = (Android.Net.Uri)camera.Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput);
            byte[] source = ImageTests.Jpeg(640, 480);
            File.WriteAllBytes(AndroidHost.GetPathForUri(output), source);
            ((Activity)camera.Source).PerformActivityResult(camera.RequestCode, Result.Ok, null);

            // The task completes only after the activity result is delivered, and the wait is
            // capped at ten seconds.
            Assert.True(taking.Wait(10000));
            using var before = SKBitmap.Decode(source);
            using var after = SKBitmap.Decode(System.Convert.FromBase64String(taking.Result.base64data));
            Assert.Equal((640, 480), (after.Width, after.Height));
            // The date stamp sits in the bottom-left band; the top of the photo is untouched.
            Assert.True(Changed(before, after, 0, 430, 320, 480) > 500);
            // The top 640 × 300 region has 192,000 pixels, and fewer than 50 may change. The
            // bottom-left band is 320 × 50 = 16,000 pixels and needs over 500 changed.
            Assert.True(Changed(before, after, 0, 0, 640, 300) < 50);
        }

        /// <summary>
        /// Counts pixels in the rectangle from left and top up to but not including right and
        /// bottom whose summed absolute RGB difference exceeds 60. For example, (100,100,100)
        /// against (130,120,105) differs by 30 + 20 + 5 = 55 and is not counted. Both bitmaps must
        /// cover the rectangle.
        /// </summary>
        private static int Changed(SKBitmap a, SKBitmap b, int left, int top, int right, int bottom)
        {
            int changed = 0;
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    SKColor p = a.GetPixel(x, y), q = b.GetPixel(x, y);
                    if (System.Math.Abs(p.Red - q.Red) + System.Math.Abs(p.Green - q.Green) + System.Math.Abs(p.Blue - q.Blue) > 60)
                        changed++;
                }
            }
            return changed;
        }
    }
}
