// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanningOptions, not served by any registry: what a scanner
// looks for and how hard it tries.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>
        /// Formats to look for; null or empty for all that ZXing reads.
        /// </summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }

        public bool? TryHarder { get; set; }

        /// <summary>
        /// Also looks for codes turned a quarter.
        /// </summary>
        public bool? AutoRotate { get; set; }

        /// <summary>
        /// Which camera takes the picture; the device picks the image, so nothing here reads it.
        /// </summary>
        public bool? UseFrontCameraIfAvailable { get; set; }
    }
}
