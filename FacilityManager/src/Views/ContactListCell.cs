/*
 * Shows one contact in a list as a cell with a bold name row above tappable phone and email rows.
 * The name and email text come from bindings to LookupLabel and Email. The phone text and whether
 * each of those two rows is visible are set in OnBindingContextChanged, so they follow each new
 * Contact. A tap does nothing in the cell itself: it publishes a MessagingCenter message from this
 * cell for a subscriber elsewhere, PHONE_CLICKED with the raw phone string or EMAIL_CLICKED with
 * the whole Contact.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.Utils;
using FacilityManager.Models;
using PhoneNumbers;
using FacilityManager.LocalizationResources;

namespace FacilityManager.Views
{
    public class ContactListCell : ViewCell
    {
        talrarelLabel NameLabel;
        talrarelLabel PhoneLabel;
        talrarelLabel EmailLabel;
        talrarelStackLayout PhoneStack, EmailStack;
        /// <summary>
        /// Message keys for MessagingCenter; a subscriber has to register with sender type
        /// ContactListCell and the matching argument type, String for PHONE_CLICKED and Contact for
        /// EMAIL_CLICKED, or it will not receive the message.
        /// </summary>
        public static string PHONE_CLICKED = "PHONE_CLICKED";
        public static string EMAIL_CLICKED = "EMAIL_CLICKED";

        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Caches the theme stylesheet after its first non-null read, so the colour lookups in the
        /// constructor share one instance.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if(_talrarelStyle == null)
                {
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                }
                return _talrarelStyle;
            }
        }

        public ContactListCell()
        {
            // setup grid with the contact name on top and the phone and email rows below
            Grid mainGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = GridLength.Star
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // The name row takes the remaining height, while the phone and email rows
                        // size to their content.
                        Height = GridLength.Star
                    },
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    }
                },
                RowSpacing = 0,
                Padding = 5,
            };

            // name label
            NameLabel = CommonViewGenerators.GetCaptionStyleLabel();
            NameLabel.FontSize = 18;
            NameLabel.FontAttributes = FontAttributes.Bold;

            // phone label (with icon)
            PhoneLabel = CommonViewGenerators.GetCaptionStyleLabel(Color.FromHex(talrarelStyle.Variables.Colors.Info));

            // email label (with icon)
            EmailLabel = CommonViewGenerators.GetCaptionStyleLabel(Color.FromHex(talrarelStyle.Variables.Colors.Info));

            // stacklayout for the phone icon and phone label and tapGesture
            PhoneStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 2.5,
                Margin = 0,
                Spacing = 15,
                Children =
                {
                    new talrarelLabel()
                        {
                                Text = IconSet.fa_Phone.GetDescription().ToString(),
                                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                                FontSize = 14,
                                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
                        },
                        PhoneLabel
                }
            };
            PhoneStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Sends the unformatted PhoneNumber from the model, not the formatted text
                    // shown in PhoneLabel.
                    MessagingCenter.Send<ContactListCell, String>(this, ContactListCell.PHONE_CLICKED, (BindingContext as Contact).PhoneNumber);
                })
            });

            // stacklayout for the email icon and email lable and tapGesture
            EmailStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 2.5,
                Margin = 0,
                Spacing = 15,
                Children =
                {
                    new talrarelLabel()
                        {
                                Text = IconSet.fa_Envelope.GetDescription().ToString(),
                                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                                FontSize = 14,
                                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
                        },
                    EmailLabel
                }
            };
            EmailStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Sends the Contact itself rather than its email string, unlike the phone tap.
                    MessagingCenter.Send<ContactListCell, Contact>(this, ContactListCell.EMAIL_CLICKED, (BindingContext as Contact));
                })
            });

            // bind
            NameLabel.SetBinding(talrarelLabel.TextProperty, "LookupLabel");
            // PhoneLabel gets no binding because its text is built and formatted in
            // OnBindingContextChanged.
            EmailLabel.SetBinding(talrarelLabel.TextProperty, "Email");

            // setup spacing
            NameLabel.Padding = 2.5;

            // The row indices follow the grid's three row definitions: 0 name, 1 phone, 2 email.
            mainGrid.Children.Add(NameLabel, 0, 0);
            mainGrid.Children.Add(PhoneStack, 0, 1);
            mainGrid.Children.Add(EmailStack, 0, 2);
            View = mainGrid;

        }

        /// <summary>
        /// Runs each time the cell gets a new context. A context that is not a Contact leaves the
        /// labels and row visibility as they were.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;
            if (BindingContext is Contact contact)
            {
                // A blank or whitespace-only number hides the whole phone row.
                if(!String.IsNullOrWhiteSpace(contact.PhoneNumber))
                {
                    PhoneNumber phone = Common.GetPhoneNumber(contact.PhoneNumber);
                    var number = contact.PhoneNumber;
                    // An initialized parse is rebuilt in international form before formatting. For
                    // example, CountryCode 1 and NationalNumber 2025550123 give "+12025550123".
                    // Otherwise the raw string is shown as entered.
                    if (phone.IsInitialized)
                    {
                        number = Common.FormatPhoneNumber($"+{phone.CountryCode}{phone.NationalNumber}");
                        
                    }
                    PhoneLabel.Text = number;
                    PhoneStack.IsVisible = true;
                }
                else
                {
                    // The label is cleared as well as hidden, so it does not keep the previous
                    // contact's number when the context changes.
                    PhoneLabel.Text = "";
                    PhoneStack.IsVisible = false;
                }

                // The email text itself comes from the binding; only the visibility is decided
                // here.
                EmailStack.IsVisible = !String.IsNullOrWhiteSpace(contact.Email);
            }
        }

    }
}
