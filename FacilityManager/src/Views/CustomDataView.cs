/*
 * Builds an editable form from a list of OneToManyData entries, stacking one caption row and one
 * input control per entry vertically. Each entry's ColumnType chooses its control. The control's
 * binding context is the entry, so edits are written straight back to that entry's Value. Entries
 * whose ColumnType does not parse as a ColumnTypes value are skipped and get no UI. The list is
 * read only during construction, so later changes to it do not change the form.
 */
using FacilityManager.Controls;
using FacilityManager.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Utils;
using FacilityManager.Utils;

namespace FacilityManager.Views
{
    public class CustomDataView : ContentView
    {
        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Caches the theme stylesheet after its first non-null read.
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

        List<OneToManyData> _OneToManyData;

        public CustomDataView(List<OneToManyData> otmData)
        {
            _OneToManyData = otmData;

            var mainLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            foreach (var data in _OneToManyData)
            {
                View dataEntry;
                // Enum.TryParse is case-sensitive in this overload, and a numeric string also
                // parses as the enum value with that number.
                if(Enum.TryParse(data.ColumnType, out ColumnTypes colType) )
                {
                    var infoLabel = new talrarelLabel { LabelType = LabelTypes.Caption, Text = data.ColumnDescription };

                    // The used/allowed character count is shown only for TEXT. For example, Value
                    // "Hello" with ColumnSize 20 gives "5/20". A null or whitespace-only Value
                    // counts as 0.
                    var lengthIndicator = new talrarelLabel { LabelType = LabelTypes.Caption, Text = colType == ColumnTypes.TEXT ? $"{(string.IsNullOrWhiteSpace(data.Value) ? 0 : data.Value.Length)}/{data.ColumnSize}" : string.Empty, HorizontalOptions = LayoutOptions.EndAndExpand };

                    var labelLayout = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Children = { infoLabel, lengthIndicator } };

                    // Required entries get a warning-coloured asterisk after the caption and the
                    // counter.
                    if(data.ColumnRequired)
                        labelLayout.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start });

                    switch (colType)
                    {
                        case ColumnTypes.DATE:
                            dataEntry = new talrarelDatePicker { Margin = 0, Padding = 0 };
                            (dataEntry as talrarelDatePicker).ValueChanged += (object sender, TALRAREL.Mobile.Controls.ValueChangedEventArgs e) => {
                                data.Value = !(dataEntry as talrarelDatePicker).Date.HasValue? "": (dataEntry as talrarelDatePicker).Date.ToString();
                            };
                            if (!string.IsNullOrEmpty(data.Value))
                            {
                                
                                // Convert.ToDateTime parses with the current culture, the same
                                // culture ToString uses when the handler writes. Text it cannot
                                // parse throws FormatException.
                                var currentValue = Convert.ToDateTime(data.Value);
                                (dataEntry as talrarelDatePicker).Date = currentValue;
                            }
                            break;
                        case ColumnTypes.LIST:
                            dataEntry = new Picker();
                            // The options are stored as one '^'-separated string, so "A^B^C"
                            // yields three choices. The selected string is bound to Value.
                            if (!string.IsNullOrWhiteSpace(data.ColumnListOptions))
                                (dataEntry as Picker).ItemsSource = data.ColumnListOptions.Split('^');
                            // On iOS the selection is committed only when the user finishes with
                            // the picker, not while scrolling through options.
                            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode((dataEntry as Picker).On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
                            (dataEntry as Picker).SetBinding(Picker.SelectedItemProperty, "Value");
                            break;
                        case ColumnTypes.INT:
                            // INT and NUM get the same numeric entry, and neither limits length
                            // here.
                            dataEntry = new FMEntry { Margin = 0, Padding = 0, InputType = talrarelEntry.talrarelInputType.Number };
                            (dataEntry as FMEntry).SetBinding(talrarelEntry.TextProperty, "Value");
                            break;
                        case ColumnTypes.NUM:
                            dataEntry = new FMEntry { Margin = 0, Padding = 0, InputType = talrarelEntry.talrarelInputType.Number };
                            (dataEntry as FMEntry).SetBinding(talrarelEntry.TextProperty, "Value");
                            break;
                        case ColumnTypes.MONEY:
                            dataEntry = new FMEntry { Margin = 0, Padding = 0, InputType = talrarelEntry.talrarelInputType.Currency };
                            (dataEntry as FMEntry).SetBinding(talrarelEntry.TextProperty, "Value");
                            break;
                        default:
                            // TEXT, and any type without its own case, gets free text capped at
                            // ColumnSize characters.
                            dataEntry = new FMEntry
                            {
                                Margin = 0,
                                Padding = 0,
                                MaxLength = data.ColumnSize
                            };
                            (dataEntry as FMEntry).SetBinding(talrarelEntry.TextProperty, "Value");
                            (dataEntry as FMEntry).ValueChanged += (object sender, TALRAREL.Mobile.Controls.ValueChangedEventArgs args) => {
                                // The counter is refreshed only for values within ColumnSize, so a
                                // longer value leaves the last count on screen.
                                if (args.NewValue == null || args.NewValue.Length <= data.ColumnSize)
                                    lengthIndicator.Text = $"{(args.NewValue == null ? 0 : args.NewValue.Length) }/{ data.ColumnSize}";
                            };
                            break;
                    }

                    mainLayout.Children.Add(labelLayout);
                    mainLayout.Children.Add(dataEntry);
                    // The "Value" bindings created above resolve against this entry once it
                    // becomes the control's binding context.
                    dataEntry.BindingContext = data;
                }               
            }

            this.Content = mainLayout;
        }
    }
}
