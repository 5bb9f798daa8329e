// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView, not served by any registry. This host has no
// camera: the device gives the scanner an image file (ScanImageFile), which is read while the view is
// scanning and analyzing, and a code found in it is raised through OnScanResult.
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; }

        /// <summary>
        /// The camera is on.
        /// </summary>
        public bool IsScanning { get; set; }

        /// <summary>
        /// Frames are searched for codes.
        /// </summary>
        public bool IsAnalyzing { get; set; }

        /// <summary>
        /// This host's camera is the device's picture files, which have no light.
        /// </summary>
        public bool HasTorch => false;

        public bool IsTorchOn { get; set; }

        /// <summary>
        /// Called by the device with the picture the camera would see. Returns the code read, or
        /// null when the scanner is off or the picture holds no code it looks for.
        /// </summary>
        public Result ScanImageFile(string imagePath)
        {
            if (!IsScanning || !IsAnalyzing)
                return null;

            Result result = ScannerImageDecoder.Decode(imagePath, Options);
            if (result != null)
                OnScanResult?.Invoke(result);
            return result;
        }
    }
}
