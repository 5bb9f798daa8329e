/*
 * A bordered field that shows the labels of the selected lookup items, or a placeholder, and opens
 * a LookupPage modally when tapped. The LookupPage holds the selection and is built only when
 * Items is set; until then, Clear and SetSelectedItems do nothing and GetSelectedItems returns an
 * empty list. Page events come in through HandleLookupEvents, which refreshes the text and passes
 * them on through OnLookupAction unless they were cancelled. The clear glyph always sits in the
 * second grid column but is transparent unless a selection is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.Interfaces;
using FacilityManager.Pages;
using FacilityManager.Utils;
using FacilityManager.Views;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Controls
{
    public class LookupControl : talrarelFrame
    {
        /// <summary>
        /// Built from the localized "tap to select" text when the control is created.
        /// </summary>
        string lookupPlaceholder = $" - {LocalizationResources.Locale.tapToSelect} - ";
        IEnumerable<IFMLookup> items;
        /// <summary>
        /// Set by the constructor and read only when the Items setter builds the LookupPage.
        /// </summary>
        bool isMultiselect = false;

        private talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Caches the theme style sheet on first use.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (this._talrarelStyle == null)
                    this._talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                return this._talrarelStyle;
            }
        }


        public IEnumerable<IFMLookup> Items
        {
            get => items;

            // Each assignment builds a new LookupPage from the value and the multiselect flag,
            // subscribes to its events and refreshes the label.
            set
            {
                this.items = value;

                this.LookupPage = new LookupPage(this.Items, this.isMultiselect);
                this.LookupPage.OnLookupAction += HandleLookupEvents;

                this.SetDisplayText();
            }
        }

        /// <summary>
        /// Setting this refreshes the label, which shows the placeholder whenever nothing with a
        /// label is selected.
        /// </summary>
        public string Placeholder
        {
            get => this.lookupPlaceholder;
            set
            {
                this.lookupPlaceholder = value;

                this.SetDisplayText();
            }
        }

        /// <summary>
        /// Raised by Clear with (Items, false), and for every page event that was not cancelled.
        /// </summary>
        public EventHandler<LookupEventArgs> OnLookupAction;

        Grid ControlContent;
        talrarelLabel DisplayLabel;
        talrarelLabel ClearButton;
        LookupPage LookupPage;

        /// <summary>
        /// On Android the clear button gets 8 units of padding. Its text starts transparent, and
        /// SetDisplayText turns it to the Danger colour only when a selection is displayed.
        /// </summary>
        public LookupControl(bool multiSelect = false, bool showClearButton = true) : base()
        {
            this.isMultiselect = multiSelect;
            int padding = 0;
            if (Device.RuntimePlatform == Device.Android)
            {
                padding = 8;
            }


            this.DisplayLabel = new talrarelLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 18,
                Text = this.Placeholder,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText)

            };

            this.ClearButton = new talrarelLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Padding = padding,
                Margin = 0,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),

                FontSize = 12,
                Text = "\uF00D",
                TextColor = Color.Transparent,
                BackgroundColor = Color.Transparent

            };

            this.ClearButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ClearClicked)
            });

            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.CornerRadius = 5;
            this.BorderThickness = 1;
            this.BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider);

            this.ControlContent = new Grid();
            // The star column gives the label the spare width; the auto column fits the clear
            // button. There is a single row.
            ControlContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            ControlContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            ControlContent.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            this.ControlContent.ColumnSpacing = 0;
            this.ControlContent.RowSpacing = 0;
            // A tap anywhere on the grid opens the lookup page.
            this.ControlContent.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(OpenLookup)
            });

            this.ControlContent.Children.Add(this.DisplayLabel, 0, 0);
            if (showClearButton)
            {
                this.ControlContent.Children.Add(this.ClearButton, 1, 0);
            }
            this.Content = ControlContent;
        }


        /// <summary>
        /// Does nothing before Items is set. Otherwise it clears the page's selection, resets the
        /// label and raises OnLookupAction with false as the second argument.
        /// </summary>
        public void Clear()
        {
            if (this.LookupPage == null)
                return;

            this.LookupPage.Clear();

            this.SetDisplayText();
            this.OnLookupAction?.Invoke(this, new LookupEventArgs(this.Items, false));

        }

        public void SetSelectedItems(List<long> IDs)
        {
            if (this.LookupPage != null)
            {

                this.LookupPage.SetSelectedItems(IDs);
                this.SetDisplayText();
            }

        }
        /// <summary>
        /// Never returns null: before Items is set it returns an empty list.
        /// </summary>
        public List<IFMLookup> GetSelectedItems()
        {
            if (this.LookupPage != null)
            {
                return this.LookupPage.GetSelectedItems();
            }

            return new List<IFMLookup>();
        }

        void ClearClicked()
        {
            this.Clear();
        }
        /// <summary>
        /// Turns off the grid while the modal push is awaited so repeated taps cannot push the page
        /// twice.
        /// </summary>
        async void OpenLookup()
        {
            if (this.ControlContent != null && this.LookupPage != null)
            {
                this.ControlContent.IsEnabled = false;
                await Navigation.PushModalAsync(this.LookupPage);
                this.ControlContent.IsEnabled = true;

            }
        }

        /// <summary>
        /// Uses the same guard as OpenLookup, but disables the tapped button. Does nothing unless
        /// the sender is a talrarelButton.
        /// </summary>
        async void SearchBtnClicked(object sender, EventArgs e)
        {
            var btn = sender as talrarelButton;

            if (btn != null && this.LookupPage != null)
            {
                btn.IsEnabled = false;
                await Navigation.PushModalAsync(this.LookupPage);
                btn.IsEnabled = true;
            }


        }

        /// <summary>
        /// Falls back to the grey placeholder in three cases: there is no page, nothing is
        /// selected, or every selected PlaceholderLabel is blank. Otherwise it joins the non-blank
        /// labels with commas, e.g. "Roof,HVAC", cuts the text to its first 35 characters, and
        /// shows it in black.
        /// </summary>
        void SetDisplayText()
        {

            if (this.LookupPage == null)
            {
                this.DisplayLabel.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText);
                this.DisplayLabel.Text = this.Placeholder;
                this.ClearButton.TextColor = Color.Transparent;
                return;
            }

            var selectedItems = this.LookupPage.GetSelectedItems();

            if (selectedItems == null || selectedItems.Count < 1)
            {
                this.DisplayLabel.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText);
                this.DisplayLabel.Text = this.Placeholder;
                this.ClearButton.TextColor = Color.Transparent;
                return;
            }

            var labelText = "";
            if (selectedItems != null)
            {
                labelText = string.Join(",", selectedItems.Where(l => !string.IsNullOrWhiteSpace(l.PlaceholderLabel)).Select(l => l.PlaceholderLabel));
            }


            if (labelText.Length < 1)
            {
                this.DisplayLabel.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText);
                this.DisplayLabel.Text = this.Placeholder;
                this.ClearButton.TextColor = Color.Transparent;
                return;
            }


            this.DisplayLabel.TextColor = Color.Black;
            this.DisplayLabel.Text = labelText.Length > 35 ? labelText.Substring(0, 35) : labelText;
            this.ClearButton.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
        }

        /// <summary>
        /// Cancelled page actions change neither the label nor the subscribers.
        /// </summary>
        private void HandleLookupEvents(object sender, LookupEventArgs e)
        {
            if (!e.DidCancel)
            {
                this.SetDisplayText();
                this.OnLookupAction?.Invoke(this, e);
            }

        }

    }
}
