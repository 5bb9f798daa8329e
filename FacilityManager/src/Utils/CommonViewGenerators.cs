/*
 * Builds reusable Xamarin.Forms pieces: a caption label, a vertical stack that puts that label
 * above any view, and a ZXing scanner page that reads only QR codes and shows a custom overlay.
 * GetLabelledItemStack builds on GetCaptionStyleLabel, while the scanner page stands on its own.
 */
using System.Collections.Generic;
using FacilityManager.LocalizationResources;
using FacilityManager.Views;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace FacilityManager.Utils
{
    public static class CommonViewGenerators
    {
        #region Methods

        public static talrarelStackLayout GetLabelledItemStack(string label, View item, Color? labelColor = null)
        {
            talrarelLabel labelView = GetCaptionStyleLabel(labelColor, label);
            // Set after the label is built, so labelled items get size 14 whatever size the
            // caption type would otherwise give.
            labelView.FontSize = 14;

            talrarelStackLayout entryStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 2
            };
            // Zero margin and padding with spacing 2 keep the pair tight, and adding the label
            // first puts it above the item.
            entryStack.Margin = new Thickness(0);
            entryStack.Padding = new Thickness(0);
            entryStack.Children.Add(labelView);
            entryStack.Children.Add(item);

            return entryStack;
        }

        public static talrarelLabel GetCaptionStyleLabel(Color? color = null, string text = "")
        {
            var label = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = text
            };

            // Without a color the label keeps whatever text color its caption type gives it.
            if (color.HasValue)
                label.TextColor = color.Value;

            return label;
        }

        public static ZXingScannerPage GetQRScannerPage(string overlayText = "")
        {
            // Declared before the overlay so the back-button lambda can capture it. The lambda
            // reads it only when the command runs, and by then it holds the page created below.
            ZXingScannerPage scannerPage = null;

            // Only QR codes are decoded, so the scanner ignores other barcode formats.
            var options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE },
            };

            // Null or empty text falls back to the localized scan prompt.
            if (string.IsNullOrEmpty(overlayText))
                overlayText = Locale.scanQRCode;

            var overlay = new QRScannerOverlay(overlayText);
            overlay.BackButtonPressed = new Command(() => scannerPage.SendBackButtonPressed());

            scannerPage = new ZXingScannerPage(options, overlay);
            return scannerPage;
        }
        #endregion
    }
}
