/*
 * Renders one three-column row of an equipment list, in one of two roles chosen by the
 * constructor. The parameterless constructor makes a data row. It shows an Equipment or
 * EquipmentWOXref from its binding context, and on tap it publishes ITEM_SELECTED with that
 * object. The string constructor makes a header row whose three titles act as sort toggles; the
 * middle title is supplied by the caller. Tapping a title moves a single shared caret into that
 * column, sets or flips the sort direction and publishes SORT_BY with the column's name. The sort
 * state and the caret are set up only in header rows.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using FacilityManager.Utils;
using FacilityManager.Models;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.LocalizationResources;

namespace FacilityManager.Views
{
    public class EquipmentListItem : Grid
    {
        /// <summary>
        /// MessagingCenter keys. Subscribers must use sender type EquipmentListItem and the
        /// argument type sent: Equipment or EquipmentWOXref for ITEM_SELECTED, and string for
        /// SORT_BY.
        /// </summary>
        public const string ITEM_SELECTED = "ITEM_SELECTED";
        public const string SORT_BY = "SORT_BY";
        talrarelLabel NameLabel = default(talrarelLabel);
        talrarelLabel MiddleLabel = default(talrarelLabel);
        talrarelLabel DescriptionLabel = default(talrarelLabel);
        talrarelLabel SortCaret;

        talrarelStackLayout NameStack = default(talrarelStackLayout);
        talrarelStackLayout MiddleStack = default(talrarelStackLayout);
        talrarelStackLayout DescriptionStack = default(talrarelStackLayout);

        /// <summary>
        /// Index of the column currently sorted (0 name, 1 middle, 2 description), or -1 before any
        /// header tap. SortAsc holds the direction for that column.
        /// </summary>
        int SortingBy;
        bool SortAsc;

        /// <summary>
        /// Data-row constructor. The labels start with no text and are filled in
        /// OnBindingContextChanged.
        /// </summary>
        public EquipmentListItem()
        {
            string faFontFamily = FontAwesomeUtil.GetFAPlatformFontFamily();

            ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                };
            ColumnSpacing = 10;
            Padding = 10;

            NameLabel = new talrarelLabel
            {
                FontFamily = faFontFamily,
                FontSize = 14,
            };

            MiddleLabel = new talrarelLabel
            {
                FontFamily = faFontFamily,
                FontSize = 14,
            };

            DescriptionLabel = new talrarelLabel
            {
                FontFamily = faFontFamily,
                FontSize = 14,
            };
            

            Children.Add(NameLabel, 0, 0);
            Children.Add(MiddleLabel, 1, 0);
            Children.Add(DescriptionLabel, 2, 0);

            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // The type match is exact. Only an object whose runtime type is exactly
                    // Equipment is sent as Equipment; anything else is sent through the
                    // EquipmentWOXref branch using an as-cast.
                    if(typeof(Equipment) == BindingContext.GetType())
                        MessagingCenter.Send<EquipmentListItem, Equipment>(this, EquipmentListItem.ITEM_SELECTED, BindingContext as Equipment);
                    else
                        MessagingCenter.Send<EquipmentListItem, EquipmentWOXref>(this, EquipmentListItem.ITEM_SELECTED, BindingContext as EquipmentWOXref);
                })
            });
        }

        /// <summary>
        /// Header-row constructor. It uses fixed titles plus middleLabelText, and each title's tap
        /// calls LabelSelected with its column index as the CommandParameter.
        /// </summary>
        public EquipmentListItem(string middleLabelText)
        {
            string faFontFamily = FontAwesomeUtil.GetFAPlatformFontFamily();

            ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                };
            ColumnSpacing = 5;
            BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.DisabledText);

            SortCaret = new talrarelLabel
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                TextColor = Color.Black,
                Padding = 0,
                Margin = 0
            };
            // -1 matches no column, so the first tap on any title always starts ascending.
            SortingBy = -1;

            NameLabel = new talrarelLabel
            {
                FontFamily = faFontFamily,
                TextColor = Color.Black,
                FontSize = 14,
                Text = Locale.equipment,
                Padding = 0
            };

            // The CommandParameter reaches LabelSelected as a boxed int and is unboxed there.
            NameLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(new Action<object>(LabelSelected)),
                CommandParameter = 0
            }) ;

            MiddleLabel = new talrarelLabel
            {
                FontFamily = faFontFamily,
                TextColor = Color.Black,
                FontSize = 14,
                Text = middleLabelText,
                Padding = 0
            };
            MiddleLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(new Action<object>(LabelSelected)),
                CommandParameter = 1
            });

            DescriptionLabel = new talrarelLabel
            {
                FontFamily = faFontFamily,
                TextColor = Color.Black,
                FontSize = 14,
                Text =Locale.desc,
                Padding = 0
            };
            DescriptionLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(new Action<object>(LabelSelected)),
                CommandParameter = 2
            });

            // Each title sits in its own stack so that the sort caret can be appended beside it.
            NameStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(8, 0, 0, 0),
                Margin = 0,
                Children =
                {
                    NameLabel
                }
            };

            MiddleStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,                
                Padding = 5,
                Margin = 0,
                Children =
                {
                    MiddleLabel
                }
            };

            DescriptionStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Margin = 0,
                Children =
                {
                    DescriptionLabel
                }
            };

            Children.Add(NameStack, 0, 0);
            Children.Add(MiddleStack, 1, 0);
            Children.Add(DescriptionStack, 2, 0);
            // Fixed height for the header row; the data-row constructor sets no height.
            HeightRequest = 30;
        }

        /// <summary>
        /// Fills the three columns from the bound object. The check for EquipmentWOXref is exact,
        /// and any other type is treated as Equipment.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;
            EquipmentWOXref xref;
            if (typeof(EquipmentWOXref) == BindingContext.GetType())
            {
                xref = BindingContext as EquipmentWOXref;
                // For a cross-reference with a parent, the parent goes in the first column and the
                // equipment in the middle column. For example, parent "Boiler A" with equipment
                // "Pump 2" shows "Boiler A" then "Pump 2". Without a parent, the equipment name
                // moves to the first column and the middle column stays empty.
                NameLabel.Text = !string.IsNullOrWhiteSpace(xref.ParentEquipmentName) ? xref.ParentEquipmentName : xref.EquipmentName;
                MiddleLabel.Text = !string.IsNullOrWhiteSpace(xref.ParentEquipmentName) ? xref.EquipmentName : "";
                DescriptionLabel.Text = xref.EquipmentDescription;
            } else
            {
                Equipment item = BindingContext as Equipment;
                NameLabel.Text = item.Name;
                MiddleLabel.Text = item.EquipmentTypeName;
                DescriptionLabel.Text = item.Description;
            }            
        }

        /// <summary>
        /// Updates the sort state for a tapped header column: a different column starts ascending,
        /// and the same column flips direction. For example, tapping 0 gives ascending, tapping 0
        /// again gives descending, and then tapping 2 gives ascending on description.
        /// </summary>
        private void LabelSelected(object item)
        {
            int column = (int)item;

            if (SortingBy != column)
            {
                SortAsc = true;
                SortCaret.Text = IconSet.fa_CaretUp.GetDescription().ToString();
            }
            else
            {
                SortAsc = !SortAsc;
                if (SortAsc) SortCaret.Text = IconSet.fa_CaretUp.GetDescription().ToString();
                else SortCaret.Text = IconSet.fa_CaretDown.GetDescription().ToString();
            }

            SortingBy = column;

            // One caret instance is shared, so it is removed from every stack before being added
            // to the tapped column, and at most one column ever shows it.
            NameStack.Children.Remove(SortCaret);
            MiddleStack.Children.Remove(SortCaret);
            DescriptionStack.Children.Remove(SortCaret);
            if (column == 0)
            {
                NameStack.Children.Add(SortCaret);
            }
            else if (column == 1)
            {
                MiddleStack.Children.Add(SortCaret);
            } else
            {
                // Any index other than 0 or 1 places the caret in the description column.
                DescriptionStack.Children.Add(SortCaret);
            }

            // Only the column name is sent; the direction held in SortAsc is not part of the
            // message.
            MessagingCenter.Send<EquipmentListItem, string>(this, EquipmentListItem.SORT_BY, column == 0 ? "Name" : column == 1 ? "Middle" : "Description");
        }
    }
}
