/*
 * Shows one framed signature slot per signature setup entry for an inspection, PM or work order
 * record, and lets the user tap a slot to capture that signature. The constructor loads the record
 * through the matching DAL to choose the setup list, then reloads the signatures from SignatureDAL
 * and calls InitFrame once per setup entry. InitFrame fills SigFrames in the same order the grid
 * rows use. Each slot opens a SignaturePage, and when that page raises SignatureSaved the slot is
 * redrawn with the new image and the event is passed on to this page's own subscribers.
 */
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.Pages
{
    public class SignatureListPage : ContentPage
    {
        private SignatureDAL _sigDal;
        /// <summary>
        /// Created on first use and reused for every later call on this page.
        /// </summary>
        private SignatureDAL SigDAL => _sigDal ?? (_sigDal = new SignatureDAL());
        private PointerTypeEnum ObjectType;
        private long RecordId;
        /// <summary>
        /// Replaced by the SignatureDAL lookup at the end of the constructor, and appended to
        /// whenever a child page saves a signature.
        /// </summary>
        private List<Signature> Signatures;
        private List<SignatureSetup> SignatureSetup;
        /// <summary>
        /// Index i holds the frame built for SignatureSetup[i], because InitFrame appends exactly
        /// one frame per call and is called in index order.
        /// </summary>
        private List<talrarelFrame> SigFrames;
        /// <summary>
        /// Re-raised with the sender and arguments received from the child SignaturePage, so
        /// subscribers see the child page as sender.
        /// </summary>
        public event EventHandler<SignatureSavedEventArgs> SignatureSaved;

        public SignatureListPage(PointerTypeEnum type, long recordId)
        {
            // CommInspection uses the inspection label, WorkOrder the work order label, and any
            // other type falls back to the PM label; for example, a work order with record 42
            // reads as the localized "signatures for" text, the work order label, then "# 42".
            Title = $"{Locale.signaturesFor} {(type == PointerTypeEnum.CommInspection ? Locale.insp : (type == PointerTypeEnum.WorkOrder ? Locale.wo : Locale.pm))}# {recordId}";
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            ObjectType = type;
            RecordId = recordId;

            // Only inspections carry their own setup list; PM and work order records get a single
            // optional tenant slot.
            if (type == PointerTypeEnum.CommInspection)
            {
                var Inspection = new InspectionDAL().GetInspection(recordId);
                Signatures = Inspection.Signatures;
                SignatureSetup = Inspection.SignatureSetup;
            }
            else if (type == PointerTypeEnum.PM)
            {
                var PM = new PMDAL().GetPM(recordId);
                Signatures = PM.Signatures;
                SignatureSetup = new List<SignatureSetup>() {
                        new SignatureSetup(){ Label = Locale.tenant, IsMandatory = false, Type = SignatureTypeEnum.Tenant },
                    };
            }
            else
            {
                var workOrder = new WorkOrderDAL().GetWorkOrder(recordId);
                // The work order's single signature is wrapped in a list so InitFrame can search
                // it like the others.
                Signatures = new List<Signature>() { workOrder.Signature };
                SignatureSetup = new List<SignatureSetup>() {
                        new SignatureSetup(){ Label = Locale.tenant, IsMandatory = false, Type = SignatureTypeEnum.Tenant },
                    };
            }
            // Runs for all three record types and replaces the list read in the branch above,
            // while the SignatureSetup chosen there is kept.
            Signatures = SigDAL.GetSignatures(ObjectType, RecordId);

            // Three equal rows; slot i goes into row i, so with three setup entries each slot gets
            // a third of the height.
            var grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

           
            SigFrames = new List<talrarelFrame>();
            for (int i = 0; i < SignatureSetup.Count; i++)
            {
                // Must run before SigFrames[i] is read, because InitFrame is what appends that
                // frame.
                InitFrame(i);
                grid.Children.Add(SigFrames[i], 0, i);
            }
            Content = grid;
        }

        /// <summary>
        /// Builds the slot for SignatureSetup[index] and appends it to SigFrames, finding its
        /// existing signature by signature type.
        /// </summary>
        private void InitFrame(int index)
        {
            var sigLabel = SignatureSetup[index];
            // Takes the first signature with the same type; sig is null when no signature of that
            // type has been loaded.
            var sig = Signatures.FirstOrDefault(s => s.SignatureType == sigLabel.Type);

            Label signerName;
            Label signedDate;
            Grid layoutGrid;
            Frame signatureFrame;

            // Row 0 holds the title across both columns, row 1 holds signer name on the left and
            // date on the right, and row 2 gives the signature area the remaining height.
            layoutGrid = new Grid()
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 10
            };

            var labelStackLayout = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Padding = 0,
                Margin = 0,
                Children = {
                    new Label {
                        FontSize = 16,
                        Text = sigLabel.Label
                    },
                    new Label {
                        FontSize = 16,
                        Text = "*",
                        TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Danger),
                        IsVisible = sigLabel.IsMandatory
                    }
                },
                HorizontalOptions = LayoutOptions.Center
            };

            signerName = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                Text = sig != null ? sig.SignerName : string.Empty
            };
            signedDate = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                Text = sig != null ? $"[{sig.SignedDate.ToShortDateString()} {sig.SignedDate.ToLongTimeString()}]" : string.Empty
            };

            signatureFrame = new Frame
            {
                BorderColor = Color.Black,
                HasShadow = false,
                CornerRadius = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Tapping opens a SignaturePage for this slot's label and signature type.
            signatureFrame.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((async () =>
            {
                var signaturePage = new SignaturePage(ObjectType, RecordId, sigLabel.Label, sigLabel.Type);

                // The lambda captures this slot's labels, grid and frame, so a save updates only
                // the slot that was tapped.
                signaturePage.SignatureSaved += ((o, e) =>
                {
                    if (Signatures == null)
                        Signatures = new List<Signature>();
                    Signatures.Add(e.Signature);

                    signerName.Text = e.Signature.SignerName;
                    signedDate.Text = $"[{e.Signature.SignedDate.ToShortDateString()} {e.Signature.SignedDate.ToLongTimeString()}]";

                    // Name and date are placed into row 1 here, because a slot that started empty
                    // never added them.
                    layoutGrid.Children.Add(signerName, 0, 1);
                    layoutGrid.Children.Add(signedDate, 1, 1);
                    signatureFrame.Content = new Image
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(e.Signature.SignatureData))),
                        Aspect = Aspect.AspectFit
                    };

                    // Forwards the child page's sender and arguments unchanged to this page's
                    // subscribers.
                    SignatureSaved?.Invoke(o, e);
                });

                // The handler is attached before the push, so a save on the child page reaches
                // this slot.
                await Navigation.PushAsync(signaturePage);
            }))});
            if (sig != null)
            {
                // A found signature is shown as its image; otherwise the frame shows the localized
                // prompt to tap and sign.
                signatureFrame.Content = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(sig.SignatureData))),
                    Aspect = Aspect.AspectFit
                };
            }
            else
            {
                signatureFrame.Content = new Label
                {
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = Locale.clickToSign
                };
            }

            layoutGrid.Children.Add(labelStackLayout, 0, 2, 0, 1);
            // Row 1 is filled only when signerName got text above, which is the empty string when
            // no signature matched.
            if (signerName.Text != string.Empty)
            {
                layoutGrid.Children.Add(signerName, 0, 1);
                layoutGrid.Children.Add(signedDate, 1, 1);
            }
            layoutGrid.Children.Add(signatureFrame, 0, 2, 2, 3);
            // Wrapped with padding 5; its position in SigFrames equals index because frames are
            // appended in call order.
            SigFrames.Add(new talrarelFrame()
            {
                Content = layoutGrid,
                Padding = 5
            });
        }
    }
}
