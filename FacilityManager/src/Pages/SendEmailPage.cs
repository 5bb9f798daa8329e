/*
 * Lets the user email the vendor of a work order. The constructor sets the title and layout, then
 * starts SetEmailForm without awaiting it. That method loads the vendor, builds the form grid and
 * fills in default field values. OnAppearing refills those defaults once the form exists. The send
 * handler strips HTML from the subject and body, picks a single reply-to address and sends an
 * EmailRequest through WorkOrderDAL, closing the page on success.
 */
using System;
using System.Collections.Generic;
using FacilityManager.LocalizationResources;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using Ganss.Xss;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    public class SendEmailPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Work order passed to the constructor; its vendor id, number and description feed the
        /// form, and it is attached to the outgoing request.
        /// </summary>
        WorkOrder WO;
        /// <summary>
        /// Stays null until the vendor lookup succeeds; SetDefaultFields reads it with a
        /// null-conditional, so a null vendor leaves the recipient blank.
        /// </summary>
        Vendor Vendor;

        Grid FormGrid;
        talrarelButton SendButton;

        /// <summary>
        /// Read-only label holding the vendor's address; its text becomes the request's recipient
        /// list as-is.
        /// </summary>
        talrarelLabel To;
        FMEntry ReplyToManual;

        FMEntry Subject;
        Editor Body;

        /// <summary>
        /// SetEmailForm is async void, so the constructor returns before the vendor arrives and the
        /// page has no content until that call completes.
        /// </summary>
        public SendEmailPage(WorkOrder wo)
        {
            Title = Locale.sendEmail;
            WO = wo;

			Padding = new Thickness(0);
			// Padding is zero, so the safe area keeps the content clear of the iOS notch and home
			// indicator.
			On<iOS>().SetUseSafeArea(true);

			SetEmailForm();
        }

        private async void SetEmailForm()
        {
            var vendorResponse = await new VendorDAL().GetVendor(WO.VendorId);
            // An expired session alerts and returns to the root page before any controls are
            // built.
            if (vendorResponse.AuthenticationRequired)
            {
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return;
            }
            // On any other failure the error is shown and the page is popped, and Vendor keeps its
            // null value.
            if (vendorResponse.Success)
                Vendor = vendorResponse.Item;
            else
            {
                await DisplayAlert(Locale.err_err, vendorResponse.ErrorMessage, Locale.ok);
                await Navigation.PopAsync();
            }

			// Three auto rows hold To, Reply To and Subject, the star row gives the body all
			// remaining height, and the last auto row holds the button; column 0 sizes to the
			// labels while column 1 fills the width.
			FormGrid = new Grid
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),

				RowDefinitions =
				{
					// To/reply/subject
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },

					// Body (big)
					new RowDefinition { Height = GridLength.Star },

					// Send button
					new RowDefinition { Height = GridLength.Auto },
				},
				ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star },
					},

				ColumnSpacing = 10,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// To
			FormGrid.Children.Add(new talrarelLabel
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),

				Text = Locale.to + ":"
			}, 0, 0);
			To = new talrarelLabel
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),
			};
			FormGrid.Children.Add(To, 1, 0);

			// Reply To
			FormGrid.Children.Add(new talrarelLabel
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),

				Text = Locale.replyTo + ":",
			}, 0, 1);

			ReplyToManual = new FMEntry()
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),
				Placeholder = Locale.replyTo,
				BackgroundColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.CellBackground),
			};
			FormGrid.Children.Add(ReplyToManual, 1, 1);


			// Subject
			FormGrid.Children.Add(new talrarelLabel
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),

				Text = Locale.subject + ":",
				HorizontalOptions = LayoutOptions.Start
			}, 0, 2);
			// Shares the Subject label's cell but aligns to the end, marking the one field
			// SendBtnClicked requires.
			FormGrid.Children.Add(new talrarelLabel
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),

				Text = "*",
				TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Danger),
				HorizontalOptions = LayoutOptions.End
			}, 0, 2);
			Subject = new FMEntry()
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d),
				Placeholder = Locale.subject,
				BackgroundColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.CellBackground),
			};
			FormGrid.Children.Add(Subject, 1, 2);


			// Body
			Body = new Editor
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = Theme.talrarelStyle.Variables.FontSizes.Small,
				Placeholder = Locale.notes,
				BackgroundColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.CellBackground),
				Margin = new Thickness(0d, 20d),
			};
			// Add(view, left, right, top, bottom) spans both columns of row 3, so the editor runs
			// the full width.
			FormGrid.Children.Add(Body, 0, 2, 3, 4);

			// Send Button
			SendButton = new talrarelButton()
			{
				IsPrimary = true,
				Text = Locale.send,
				TextColor = Color.White,
				BackgroundColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
				FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
			};
			SendButton.Clicked += SendBtnClicked;
			FormGrid.Children.Add(SendButton, 0, 2, 4, 5);

			Content = new talrarelFrame
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(16d),
				BorderColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Divider),
				BorderThickness = 1f,
				Margin = new Thickness(0d),
				Content = FormGrid
			};
			// Runs only after every control exists, since SetDefaultFields writes to To,
			// ReplyToManual and Subject.
			SetDefaultFields();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing can fire before the async form build finishes, when To is still null;
            // later appearances reset the fields, replacing user edits.
            if (To == null)
                return;
            SetDefaultFields();
        }

        private void SetDefaultFields()
        {
            To.Text = Vendor?.Email;
            ReplyToManual.Text = FMSession.UserEmail;
            // With an ID of 42 and a description of "Leaky tap", the subject is the localized
            // prefix followed by "42 - Leaky tap"; a blank description drops the dash part.
            Subject.Text = Locale.woFullNum + WO.ID + (string.IsNullOrWhiteSpace(WO.BriefDescription) ? "" : " - " + WO.BriefDescription);
        }

        /// <summary>
        /// Returns the first comma- or semicolon-separated fragment that passes IsEmailValid, or an
        /// empty string when none does; fragments are not trimmed, so they are checked with any
        /// surrounding spaces.
        /// </summary>
        private string GetManualEntryText()
        {
            // Don't allow for multiple emails, only allow 1
            string manualEntryText = ReplyToManual.Text;
            if (manualEntryText.Length == 0)
                return string.Empty;

            string[] emailList = manualEntryText.Split(new char[] { ',', ';' });
            foreach (string text in emailList)
            {
                if (text.IsEmailValid())
                    return text;
            }

            return string.Empty;
        }

        async void SendBtnClicked(object sender, EventArgs args)
        {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            // With no allowed tags and KeepChildNodes on, markup is removed but its inner text is
            // kept, so "<b>Hi</b>" becomes "Hi".
            var sanitizer = new HtmlSanitizer();
            sanitizer.AllowedTags.Clear();
            sanitizer.KeepChildNodes = true;
            var sanitizedSubject = sanitizer.Sanitize(Subject.Text);
            var sanitizedBody = sanitizer.Sanitize(Body.Text);

            // The required check runs on the sanitized subject, so a subject made only of tags
            // counts as empty.
            if (!string.IsNullOrWhiteSpace(sanitizedSubject))
            {
                var emailRequest = new EmailRequest();
                emailRequest.EmailToCommaSeparated = To.Text;
                emailRequest.EmailSubject = sanitizedSubject;
                emailRequest.Notes = sanitizedBody == null ? "" : sanitizedBody;
                emailRequest.WorkOrder = WO;
                emailRequest.EmailAttachments = new List<Attachment>();

                // Handle manual entry field
                string manualEntryText = GetManualEntryText();

                // A valid manual address becomes the reply-to; text with no valid address stops
                // the send with an error; an empty field falls back to the signed-in user's email.
                if (manualEntryText.Length > 0)
                    emailRequest.ReplyToEmail = manualEntryText;
                else if (ReplyToManual.Text.Length > 0)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_invalidRecipient, Locale.ok);
                    return;
                }
                // default, when no other emails were valid
                else
                    emailRequest.ReplyToEmail = FMSession.UserEmail;

                // The indicator is shown inside the try so the finally hides it on every path,
                // including exceptions.
                try
                {
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_send);

                    var apiResponse = await new WorkOrderDAL().SendVendorEmail(emailRequest);

                    // An expired session returns to the root page, success closes this page, and
                    // any other failure shows an alert and leaves the form filled for another
                    // attempt.
                    if (apiResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                    }
                    else if (apiResponse.Success)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_failedSendingEmail, Locale.ok);
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions from the send are reported with their message instead of
                    // propagating out of the async void handler.
                    await DisplayAlert(Locale.err_err, exception.Message, Locale.ok);
                }
                finally
                {
                    activityIndicator.HideActivityIndicatorDialog();
                }
            }
            else
                await DisplayAlert(Locale.err_err, Locale.err_rsn_subjectReq, Locale.ok);
        }
    }
}
