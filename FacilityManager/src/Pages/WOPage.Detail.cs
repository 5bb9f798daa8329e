/*
 * Builds the work-order details card for the page from the shared WO record and the page flags
 * IsCompletedOrCanceled and ReadOnly. A bordered header frame holds the localized title and, when
 * editing is allowed, a tappable edit label that runs UpdateNotes. A second bordered frame stacks
 * the optional brief and problem descriptions above a two-column, four-row grid of dates,
 * requester, origin, assigned employees and two switches. Flipping a switch hands control to the
 * page's TenantResponsible_Toggled or OkToEnter_Toggled handler. Both frames go inside one outer
 * frame, which is returned for the caller to place in its layout.
 */
namespace FacilityManager.Pages
{
    using FacilityManager.LocalizationResources;
    using FacilityManager.Models;
    using FacilityManager.Utils;
    using FacilityManager.Views;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.NetworkInformation;
    using Xamarin.Forms;
    using TALRAREL.Mobile.Controls;
    using TALRAREL.Mobile.Utils;
    using static TALRAREL.Mobile.Utils.Theme;
    using TALRAREL.Mobile.Views;

    public partial class WOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Builds a new view tree on every call from the current WO values, so a later change to WO
        /// shows up only after this method is called again.
        /// </summary>
        private talrarelFrame GetDetailFrame()
        {
            var header = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex(this.talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = Locale.details
            };

            // The label text is the localized edit word, a space and the pencil icon's description
            // string, drawn in the platform's FontAwesome font.
            var editIcon = new talrarelLabel
            {
                Text = Locale.editDesc + " " + IconSet.fa_Pencil.GetDescription(),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.FromHex(this.talrarelStyle.Variables.Colors.Info)
            };

            // A tap gesture is needed because a label has no click event of its own, and the
            // command runs UpdateNotes with no parameter.
            editIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(this.UpdateNotes)
            });

            var headerLayout = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children = { header }
            };

            // add the edit icon unless editing the description is disabled
            if (!IsCompletedOrCanceled && !MobileDefaultOptions.DisableEditDescription && !ReadOnly)
            {
                headerLayout.Children.Add(editIcon);
            }

            // The header and detail frames share padding and a divider-colored border, so they
            // read as two sections of one card.
            var headerFrame = new talrarelFrame()
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(this.talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = headerLayout
            };

            var detailFrame = new talrarelFrame()
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(this.talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
            };

            var detailLayout = new talrarelStackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 4,
                Orientation = StackOrientation.Vertical,
            };

            // The brief description is added only when it holds visible text, so a null or blank
            // value leaves no empty bold line.
            if (!string.IsNullOrWhiteSpace(WO.BriefDescription))
            {
                talrarelLabel briefLabel = new talrarelLabel { LabelType = LabelTypes.BoldText, FontAttributes = FontAttributes.Bold, FontSize = 18, Text = WO.BriefDescription };
                detailLayout.Children.Add(briefLabel);
            }

            // The "description" caption and its text are added together, so the caption never
            // appears without a description under it.
            if (!string.IsNullOrWhiteSpace(WO.ProblemDescription))
            {
                var descHeader = new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.desc };
                var descLabel = new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = WO.ProblemDescription };
                detailLayout.Children.Add(descHeader);
                detailLayout.Children.Add(descLabel);
            }

            // Both columns are star-sized and share the width equally, while the four auto rows
            // take the height of their content.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height= GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto }
                },
                RowSpacing = 10,
                Margin = new Thickness(0, 5, 0, 0)
            };

            // Children.Add takes the column and then the row, so this cell is column 0, row 0. A
            // null CallDate shows an empty string, and "G" formats a date and a long time in the
            // current UI culture.
            grid.Children.Add(new talrarelStackLayout()
            {
                Spacing = 0,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.createdDate },
                    new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = WO.CallDate?.ToString("G", System.Globalization.CultureInfo.CurrentUICulture) ?? "" }
                }
            }, 0, 0);

            // The due-date cell (column 1, row 0) is added only when a due date exists; otherwise
            // that cell stays empty. "d" gives the short date with no time.
            if (WO.DueDate != null)
            {
                grid.Children.Add(new talrarelStackLayout()
                {
                    Spacing = 0,
                    Children =
                    {
                        new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.dueDate },
                        new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = WO.DueDate?.ToString("d", System.Globalization.CultureInfo.CurrentUICulture) ?? "" }
                    }
                }, 1, 0);
            }

            // Tail truncation keeps a long requester name on one line, so it does not widen or
            // push against the origin cell beside it.
            grid.Children.Add(new talrarelStackLayout()
            {
                Spacing = 0,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.createdBy },
                    new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = WO.RequestedBy, LineBreakMode = LineBreakMode.TailTruncation }
                }
            }, 0, 1);

            grid.Children.Add(new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.origin },
                    new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = WO.WOOriginDesc }
                }
            }, 1, 1);

            // The caption is the first child, and the employee names are appended below it.
            var assignedToLayout = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children = { new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.assignedTo } }
            };

            // A null Labors list falls back to an empty list. Deleted labor entries are skipped,
            // and Distinct lists an employee with several labor lines only once; for example,
            // entries for A, A and B show A and B.
            foreach (string employeeName in WO.Labors?.Where(l => !l.IsDeleted)?.Select(l => l.EmployeeName)?.Distinct()?.ToList() ?? new List<string>())
                assignedToLayout.Children.Add(new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = employeeName });

            // The "unassigned" label is added only when Labors is null or has no entries at all.
            if (WO.Labors == null || WO.Labors.Count <= 0)
                assignedToLayout.Children.Add(new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.unassigned });

            grid.Children.Add(assignedToLayout, 0, 2);
            // Spanning both columns gives the employee list the full card width in row 2.
            Grid.SetColumnSpan(assignedToLayout, 2);

            // The switch is disabled for completed, canceled or read-only work orders, so the
            // value is only shown there.
            var tenantResponsibleSwitch = new Xamarin.Forms.Switch
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsToggled = WO.TenantResponsible,
                IsEnabled = !IsCompletedOrCanceled && !ReadOnly
            };

            // The handler is attached after IsToggled has been set in the initializer, so loading
            // the stored value does not run the handler as if the user had changed it.
            tenantResponsibleSwitch.Toggled += TenantResponsible_Toggled;

            grid.Children.Add(new talrarelStackLayout()
            {
                Spacing = 0,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.tenantResp },
                    tenantResponsibleSwitch,
                }
            }, 0, 3);

            // Only this switch sets OnColor, using the theme's info color; the tenant switch keeps
            // the default on color.
            var okToEnterSwitch = new Xamarin.Forms.Switch
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsToggled = WO.OKToEnter,
                IsEnabled = !IsCompletedOrCanceled && !ReadOnly,
                OnColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };

            // As with the tenant switch, the handler is attached after the initial value is set.
            okToEnterSwitch.Toggled += OkToEnter_Toggled;
            grid.Children.Add(new talrarelStackLayout()
            {
                Spacing = 0,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Default, Text = Locale.okToEnter },
                    okToEnterSwitch
                }
            }, 1, 3);

            // The grid is added last, so it always sits below whichever description labels were
            // added above.
            detailLayout.Children.Add(grid);
            detailFrame.Content = detailLayout;

            // Zero spacing stacks the header frame directly on the detail frame, so their borders
            // meet without a gap.
            var stack = new talrarelStackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children =
                {
                    headerFrame,
                    detailFrame
                }
            };

            // The outer frame has no padding and supplies the cell background and the surrounding
            // divider border for the whole card.
            return new talrarelFrame()
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(this.talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(this.talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = stack
            };
		}
    }
}
