// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerPage, not served by any registry: a page holding a
// ZXingScannerView under the given overlay. It scans while it is shown; the device feeds it pictures
// through ScanImageFile.
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        private readonly ZXingScannerView scannerView;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            scannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Options = options ?? new MobileBarcodeScanningOptions(),
                IsAnalyzing = true
            };
            scannerView.OnScanResult += result => OnScanResult?.Invoke(result);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.Children.Add(scannerView);
            if (customOverlay != null)
                grid.Children.Add(customOverlay);
            Content = grid;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => scannerView.IsScanning;
            set => scannerView.IsScanning = value;
        }

        /// <summary>
        /// Called by the device with the picture the camera would see; see ZXingScannerView.
        /// </summary>
        public Result ScanImageFile(string imagePath)
        {
            return scannerView.ScanImageFile(imagePath);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scannerView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            scannerView.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
