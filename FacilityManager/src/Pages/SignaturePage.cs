/*
 * Shows a landscape signature screen for one record and signature type. If SignatureDAL already
 * holds a signature for that pair, the page shows the stored image with a signer name field that
 * can't be edited and an OK button that only goes back. Otherwise it shows a signer name entry and
 * a drawing pad, and OK checks the name and strokes, renders the pad to PNG, base64-encodes it and
 * uploads it through SignatureDAL. On a successful upload it raises SignatureSaved with the
 * returned signature before popping. Orientation is held in sensor landscape while the page is
 * visible and released when it disappears.
 */
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Entry = Xamarin.Forms.Entry;

namespace FacilityManager.Pages
{
    public class SignaturePage : ContentPage
    {
        private SignatureDAL _sigDal;
        /// <summary>
        /// Created on first use and reused for the lookup, the new ID and the upload.
        /// </summary>
        private SignatureDAL SigDAL => _sigDal ?? (_sigDal = new SignatureDAL());
        private Entry SignerEntry;
        /// <summary>
        /// Raised only after a successful upload, carrying the signature returned by the DAL.
        /// </summary>
        public event EventHandler<SignatureSavedEventArgs> SignatureSaved;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Holds landscape while the page is visible; OnDisappearing hands orientation back to
            // the user.
            DependencyService.Get<IDeviceOrientation>().SetSensorLandscape();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<IDeviceOrientation>().SetFullUser();
        }

        /// <summary>
        /// A MemoryStream returns its whole contents through ToArray whatever its position; any
        /// other stream is copied from its current position into a new MemoryStream.
        /// </summary>
        private byte[] ReadAllBytes(Stream instream)
        {
            if (instream is MemoryStream)
                return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Resolved in a field initializer, so it is available before the constructor body builds
        /// the OK command.
        /// </summary>
        IActivityIndicatorDialog ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

        public SignaturePage(PointerTypeEnum type, long recordId, string label = "", SignatureTypeEnum signatureType = SignatureTypeEnum.Tenant)
        {
            // An empty label gives a title built from the record id; any other label is named in
            // the title.
            if (label == "")
                Title = $"#{recordId.ToString()} {Locale.signature}";
            else
                Title = $"{Locale.signatureFor} {label}";
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            var layoutGrid = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Whether a signature already exists for this record and type decides between view
            // mode and capture mode.
            var existingSignature = SigDAL.GetSignature(type, recordId, signatureType);
            if (existingSignature != null)
            {
                SignerEntry = new Entry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = existingSignature.SignerName != null ? existingSignature.SignerName : "",
                    IsEnabled = false
                };
                layoutGrid.Children.Add(SignerEntry);
                var signature = new Image()
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(existingSignature.SignatureData))),
                    Aspect = Aspect.AspectFit,
                };

                var okBtn = new ToolbarItem
                {
                    Text = Locale.ok
                };

                // In view mode OK only goes back; nothing is saved or raised.
                okBtn.Command = new Command(async () =>
                {
                    await Navigation.PopAsync();
                });

                ToolbarItems.Add(okBtn);

                // The proportional rectangle 0,0,1,1 with all flags makes the image fill the whole
                // AbsoluteLayout.
                layoutGrid.Children.Add(signature, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
            {
                SignerEntry = new Entry()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Placeholder = Locale.signerName
                };
                layoutGrid.Children.Add(SignerEntry);

                var signature = new SignaturePadView
                {
                    BackgroundImage = null,
                    ClearText = string.Empty,
                    CaptionText = Locale.signHere
                };

                var clearBtn = new ToolbarItem
                {
                    Text = Locale.clear,
                    Command = new Command(() =>
                    {
                        signature.Clear();
                    })
                };

                ToolbarItems.Add(clearBtn);

                var okBtn = new ToolbarItem
                {
                    Text = Locale.ok
                };

                okBtn.Command = new Command(async () =>
                {
                    // Disabled first so a second tap can't start another save while the awaits
                    // below are running.
                    okBtn.IsEnabled = false;
                    if (string.IsNullOrEmpty(SignerEntry.Text))
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_rsn_signerNameReq, Locale.ok);
                        okBtn.IsEnabled = true;
                    }
                    else if (signature.Strokes.Any(stroke => stroke.Count() > 1))
                    {
                        ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                        // The pad is rendered as a PNG with black strokes, then read fully and
                        // base64-encoded for storage.
                        var bm = await signature.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, 1f, false, true);
                        var b64 = Convert.ToBase64String(ReadAllBytes(bm));
                        var signatureObj = new Signature()
                        {
                            ID = SigDAL.GetNewSignatureID(),
                            RecordId = recordId,
                            Type = type,
                            SignatureData = b64,
                            SignerName = SignerEntry.Text,
                            SignedDate = DateTime.Now,
                            SignatureType = signatureType,
                            IsModified = true
                        };

                        var DALResponse = await SigDAL.UploadSignature(signatureObj);
                        ActivityIndicator.HideActivityIndicatorDialog();
                        // On an expired token the user is sent back to the root page, and the
                        // return skips re-enabling the button.
                        if (DALResponse.AuthenticationRequired)
                        {
                            await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                            await Navigation.PopToRootAsync();
                            return;
                        }
                        else if (!DALResponse.Success)
                        {
                            await DisplayAlert(Locale.err_err, Locale.err_upload, Locale.ok);
                            okBtn.IsEnabled = true;
                        }
                        else
                        {
                            // Raised before the pop, so the listing page updates its slot while
                            // this page is still on the stack.
                            SignatureSaved?.Invoke(this, new SignatureSavedEventArgs(DALResponse.Item));
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_rsn_signatureReq, Locale.ok);
                    }
                    // Reached by every path except the expired-token return, so the button is
                    // enabled again after an error alert and after a successful save.
                    okBtn.IsEnabled = true;
                });
                ToolbarItems.Add(okBtn);
                layoutGrid.Children.Add(signature, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }

            // The signer entry sits above the pad or image, and the layout fills whatever space is
            // left.
            var mainStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    SignerEntry,
                    layoutGrid
                }
            };
            Content = mainStackLayout;
        }
    }
}
