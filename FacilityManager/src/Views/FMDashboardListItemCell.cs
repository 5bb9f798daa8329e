/*
 * A list cell that shows one workload item from a WorkloadItemVM: a work order, a
 * preventive-maintenance (PM) task or a commercial inspection. The constructor builds the layout
 * once. Each time the binding context changes, OnBindingContextChanged empties the secondary grid
 * and picks one of three fill methods by the item's PointerType. Those methods update the fixed
 * labels in place and add fresh views to the secondary grid. The action button and the notebook
 * icon send MessagingCenter messages carrying the bound item, and the cell looks up property and
 * priority data through a lazily created SetupDAL.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using FacilityManager.Utils;
using Plugin.Connectivity;
using FacilityManager.DAL;
using System.Linq;
using System.Globalization;
using FacilityManager.ViewModels;
using System.Collections.Generic;

namespace FacilityManager.Views
{
    public class FMDashboardListItemCell : ViewCell
    {
        /// <summary>
        /// These status texts are compared by exact, case-sensitive ordinal match to turn the
        /// action button into a View button. Work orders check "Work Completed", while PM and
        /// inspection items check "Completed"; both check "Canceled".
        /// </summary>
        static string STATUS_COMPLETED_WO = "Work Completed";
        static string STATUS_COMPLETED = "Completed";
        static string STATUS_CANCELED = "Canceled";

        /// <summary>
        /// These category names pick a dedicated icon when the category matches exactly; any other
        /// category, including a different letter case, gets the wrench icon.
        /// </summary>
        static string CATEGORY_HVAC = "HVAC";
        static string CATEGORY_PLUMBING = "Plumbing";
        static string CATEGORY_ELECTRICAL = "Electrical";

        private SetupDAL setupDAL;
        /// <summary>
        /// Created on first access and then reused for the life of this cell, so every later bind
        /// shares one SetupDAL instance.
        /// </summary>
        private SetupDAL SetupDAL {
            get {
                if (setupDAL == null) { setupDAL = new SetupDAL(); }
                return setupDAL;
            }
        }
        /// <summary>
        /// The currently bound item, set in OnBindingContextChanged. It stays null if the binding
        /// context is not a WorkloadItemVM, and the click handlers send it as it stands.
        /// </summary>
        WorkloadItemVM VM;

        /// <summary>
        /// These message names are public so subscribers can match them; the sender is this cell
        /// and the argument is the bound WorkloadItemVM.
        /// </summary>
        public const string ACTION_CLICKED = "ACTION_CLICKED";
        public const string NOTEBOOK_CLICKED = "NOTEBOOK_CLICKED";

        //Define UI elements
        Xamarin.Forms.Image CategoryIcon;
        TALRAREL.Mobile.Controls.talrarelLabel Category;
        TALRAREL.Mobile.Controls.talrarelLabel Subcategory;
        TALRAREL.Mobile.Controls.talrarelButton ActionButton;

        TALRAREL.Mobile.Controls.talrarelLabel IdLabel;
        TALRAREL.Mobile.Controls.talrarelLabel PrimaryLabel;
        TALRAREL.Mobile.Controls.talrarelLabel SecondaryLabel;
        TALRAREL.Mobile.Controls.talrarelLabel PropertyLabel;
        TALRAREL.Mobile.Controls.talrarelLabel NotebookIcon;
        TALRAREL.Mobile.Controls.talrarelStackLayout PropertyNameStack;
        TALRAREL.Mobile.Controls.talrarelLabel PropertyDetailLabel;
        TALRAREL.Mobile.Controls.talrarelLabel PropertySecondaryDetailLabel;

        TALRAREL.Mobile.Controls.talrarelLabel OriginLabel;
        TALRAREL.Mobile.Controls.talrarelStackLayout OriginStack;

        Grid SecondaryInfoGrid;

        /// <summary>
        /// Builds the layout once: the category and action row, then the main info grid, then the
        /// secondary grid, stacked vertically. Text is filled in later by the fill methods, not
        /// here.
        /// </summary>
        public FMDashboardListItemCell()
        {
            //Main
            var MyInfoStack = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(16)
            };

            //Category and Button Layout
            var CategoryAndButton = new Grid()
            {
                ColumnDefinitions = {
                    new ColumnDefinition{Width=GridLength.Star},
                    new ColumnDefinition{Width=GridLength.Star}
                },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnSpacing = 10
            };
            // Its image source is set per item from the category in each fill method.
            CategoryIcon = new Xamarin.Forms.Image();
            var categoryCaption = new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.category };
            Category = new talrarelLabel();
            Subcategory = new talrarelLabel();
            TALRAREL.Mobile.Controls.talrarelStackLayout catLayout = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { categoryCaption, Category, Subcategory},
                VerticalOptions = LayoutOptions.Center
            };
            TALRAREL.Mobile.Controls.talrarelStackLayout catAndIconLayout = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Padding = new Thickness(0,0,0,0),
                Margin = new Thickness(0,0,0,0),
                Orientation = StackOrientation.Horizontal,
                Children = { CategoryIcon, catLayout }
            };
            // Grid.Children.Add(view, column, row): the icon and category block go in column 0 and
            // the action button in column 1, each column taking half the width.
            CategoryAndButton.Children.Add(catAndIconLayout, 0, 0);

            // One handler is attached here for the life of the cell. What the button means comes
            // from whichever item is bound when it is tapped.
            ActionButton = new talrarelButton{ IsPrimary = true };
            ActionButton.Clicked += ActionClicked;
            CategoryAndButton.Children.Add(ActionButton, 1, 0);

            // Seven fixed rows: id, primary text, secondary text, property name, property details,
            // secondary property details and origin.
            Grid MainInfoGrid = new Grid()
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 2
            };

            //Id
            IdLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                FontSize = 22,
                TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info)
            };

            //Primary and Secondary
            PrimaryLabel = new talrarelLabel { FontSize = 18 };
            // Hidden by default; only the PM fill method can make it visible, when the equipment
            // description is not blank.
            SecondaryLabel = new talrarelLabel { LabelType = LabelTypes.Caption, LineBreakMode = LineBreakMode.TailTruncation, IsVisible = false };

            //Property Details
            PropertyLabel = new talrarelLabel { FontSize = 14 };

            // A single instance that the fill methods move into or out of PropertyNameStack,
            // depending on whether the bound property has notebook text.
            NotebookIcon = new talrarelLabel
            {
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                FontSize = 18,
                TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
                Text = EnumsHelper.GetDescription(IconSet.md_Book).ToString(),
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // A tap sends NOTEBOOK_CLICKED with the bound item.
            NotebookIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(NotebookIconClicked)
            });

            // Starts with only the property label; the notebook icon is appended next to it at
            // bind time.
            PropertyNameStack = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 10, 0, 0),
                Margin = new Thickness(0),
                Spacing = 10,
                Children = { PropertyLabel }
            };

            PropertyDetailLabel = new talrarelLabel { LabelType = LabelTypes.Caption };
            // Hidden until a work order, PM or inspection supplies non-blank secondary details.
            PropertySecondaryDetailLabel = new talrarelLabel { LabelType = LabelTypes.Caption, IsVisible = false };

            OriginLabel = new talrarelLabel { LabelType = LabelTypes.Caption };
            // Hidden here and hidden again before every bind. Only the work-order fill method
            // turns it on, when Origin is not blank.
            OriginStack = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                Children = {
                    new talrarelLabel {FontSize = 14, Text = LocalizationResources.Locale.origin +": "},
                    OriginLabel
                },
                IsVisible = false
            };

            // Each view goes in column 0 at a fixed row index from 0 to 6, matching the seven
            // auto-height rows above.
            MainInfoGrid.Children.Add(IdLabel, 0, 0);
            MainInfoGrid.Children.Add(PrimaryLabel, 0, 1);
            MainInfoGrid.Children.Add(SecondaryLabel, 0, 2);
            MainInfoGrid.Children.Add(PropertyNameStack, 0, 3);
            MainInfoGrid.Children.Add(PropertyDetailLabel, 0, 4);
            MainInfoGrid.Children.Add(PropertySecondaryDetailLabel, 0, 5);
            MainInfoGrid.Children.Add(OriginStack, 0, 6);

            // Two equal columns and six auto-height rows. Its children are discarded and rebuilt
            // on every binding-context change, and each fill method arranges them differently.
            SecondaryInfoGrid = new Grid()
            {
                Padding = new Thickness(0, 10, 0, 0),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 2
            };

            // The stack order fixes the on-screen order: category and action first, then main
            // info, then secondary info.
            MyInfoStack.Children.Add(CategoryAndButton);
            MyInfoStack.Children.Add(MainInfoGrid);
            MyInfoStack.Children.Add(SecondaryInfoGrid);

            // Makes the white padded stack the cell's visual content.
            View = MyInfoStack;
        }

        /// <summary>
        /// Passes the bound item to whoever subscribed to ACTION_CLICKED on this cell type; the
        /// button's text does not change the message.
        /// </summary>
        void ActionClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, ACTION_CLICKED, VM);
        }
        /// <summary>
        /// Called by the tap gesture command on the notebook icon.
        /// </summary>
        void NotebookIconClicked()
        {
            MessagingCenter.Send(this, NOTEBOOK_CLICKED, VM);
        }

        /// <summary>
        /// Builds the priority block: an icon glyph colored by the priority's configured color,
        /// followed by the priority text.
        /// </summary>
        private TALRAREL.Mobile.Controls.talrarelStackLayout GetPriorityStack()
        {
            // Reads the priority list from SetupDAL on every call and takes the first entry whose
            // Value matches VM.Priority, ignoring case. For example, "high" matches an entry with
            // Value "High".
            Models.Priority p = SetupDAL.GetPriorities().FirstOrDefault(x => string.Equals(x.Value, VM.Priority, StringComparison.OrdinalIgnoreCase));
            // If no entry matches, the color value stays an empty string and is passed to
            // FMColorMap as is.
            string priorityColorValue = "";
            if (p != null)
            {
                priorityColorValue = p.Color;
            }

            return new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new talrarelLabel{ TextColor = FMColorMap.GetPriorityColor(priorityColorValue), Text="\uF05A", FontFamily=FontAwesomeUtil.GetFAPlatformFontFamily()},
                    new talrarelLabel{ Text=VM.Priority }
                }
            };
        }

        /// <summary>
        /// Fills the cell for a work order: category and subcategory, action button, id and brief
        /// description, property lines and origin. It then adds status, priority, dates, requester
        /// and assignee to the empty secondary grid.
        /// </summary>
        private void OnBindingContextChangedWO()
        {
            //CategoryAndButton
            this.Category.Text = VM.Category;
            // Uses == here, so a null category falls through to the wrench icon.
            if (VM.Category == CATEGORY_HVAC)
            {
                CategoryIcon.Source = "icon_hvac.png";
            }
            else if (VM.Category == CATEGORY_PLUMBING)
            {
                CategoryIcon.Source = "icon_plumbing.png";
            }
            else if (VM.Category == CATEGORY_ELECTRICAL)
            {
                CategoryIcon.Source = "icon_electrical.png";
            }
            else
            {
                CategoryIcon.Source = "icon_wrench.png";
            }

            Subcategory.Text = VM.Subcategory;
            // The subcategory line takes space only when it has visible text.
            Subcategory.IsVisible = !string.IsNullOrWhiteSpace(VM.Subcategory);

            //Handle "Action" button logic
            if (VM.Status.Equals(STATUS_COMPLETED_WO) || VM.Status.Equals(STATUS_CANCELED))
            {
                ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                ActionButton.Text = LocalizationResources.Locale.view;
            }
            else if (VM.IsAssignedToMe)
            {
                if(VM.HasStarted)
                {
                    ActionButton.BackgroundColor = Color.FromHex("#1fc281");
                    ActionButton.Text = LocalizationResources.Locale.cntinue;
                }
                else
                {
                    ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                    ActionButton.Text = LocalizationResources.Locale.start;
                }
            }
            else
            {
                ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                ActionButton.Text = LocalizationResources.Locale.view;
            }

            // Main Info
            IdLabel.Text = VM.Id.ToString();
            PrimaryLabel.Text = VM.BriefDescription;
            // Work orders have no secondary line, so it is hidden even if a previous PM bind
            // showed it.
            SecondaryLabel.IsVisible = false;

            // Appends the code in parentheses only when it is not blank. For example, name "Main"
            // with code "M01" gives "Main (M01)", and a blank code gives just "Main".
            PropertyLabel.Text = $"{VM.PropertyName}{(string.IsNullOrWhiteSpace(VM.PropertyCode)?"": " ("+VM.PropertyCode+")" )}";
            // Looks up the property on every bind; the notebook icon is shown only when the
            // property exists and its Notebook text is not blank.
            var property = SetupDAL.GetProperty(VM.PropertyId);
            if (property != null && !string.IsNullOrWhiteSpace(property.Notebook))
            {
                // The Contains check keeps the single icon instance from being added twice when a
                // reused cell binds another item that also has a notebook.
                if (!PropertyNameStack.Children.Contains(NotebookIcon))
                {
                    PropertyNameStack.Children.Add(NotebookIcon);
                }
            }
            else
            {
                if (PropertyNameStack.Children.Contains(NotebookIcon))
                {
                    PropertyNameStack.Children.Remove(NotebookIcon);
                }
            }

            // Blank details clear the text and hide the label, so a reused cell does not show the
            // previous item's details.
            if (!string.IsNullOrWhiteSpace(VM.PropertyDetails))
            {
                PropertyDetailLabel.Text = VM.PropertyDetails;
                PropertyDetailLabel.IsVisible = true;
            }
            else
            {
                PropertyDetailLabel.Text = "";
                PropertyDetailLabel.IsVisible = false;
            }

            if (!string.IsNullOrWhiteSpace(VM.PropertySecondaryDetails))
            {
                PropertySecondaryDetailLabel.Text = VM.PropertySecondaryDetails;
                PropertySecondaryDetailLabel.IsVisible = true;
            }
            else
            {
                PropertySecondaryDetailLabel.Text = "";
                PropertySecondaryDetailLabel.IsVisible = false;
            }

            // There is no else branch because OnBindingContextChanged already hid OriginStack
            // before calling this method.
            if (!string.IsNullOrWhiteSpace(VM.Origin))
            {
                OriginLabel.Text = VM.Origin;
                OriginStack.IsVisible = true;
            }

            // Secondary Info
            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.status }, 0, 0);
            // Row 0 holds the captions and row 1 the values. Status goes in column 0 and priority
            // in column 1.
            var statusStack = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Children =
                {
                    new talrarelLabel {Text = VM.Status}
                }
            };
            SecondaryInfoGrid.Children.Add(statusStack, 0, 1);

            // With a blank priority, column 1 of rows 0 and 1 stays empty.
            if (!string.IsNullOrWhiteSpace(VM.Priority))
            {
                SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.priority }, 1, 0);
                SecondaryInfoGrid.Children.Add(GetPriorityStack(), 1, 1);
            }

            // Rows 2 and 3 hold the created date in column 0 and the due date in column 1. A null
            // created date shows an empty value, and "d" formats a short date in the current UI
            // culture.
            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.createdDate }, 0, 2);
            SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.CreatedDate != null ? ((System.DateTime)VM.CreatedDate).ToString("d", CultureInfo.CurrentUICulture) : "" }, 0, 3);
            if (VM.DueDate != null)
            {
                SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.dueDate }, 1, 2);
                // The Overdue display type is applied whenever a due date exists; the date is not
                // compared with today here.
                SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = ((System.DateTime)VM.DueDate).ToString("d", CultureInfo.CurrentUICulture), LabelDisplayType = talrarelLabel.LabelDisplayTypes.Overdue }, 1, 3);
            }
            //created by and assigned to are shown on separate rows
            talrarelLabel detailLabel = new talrarelLabel { Text = LocalizationResources.Locale.createdBy + " " + VM.RequestedBy, Padding = new Thickness(0, 2) };
            // Row 4 spans both columns, so the requester text can use the full width.
            SecondaryInfoGrid.Children.Add(detailLabel, 0, 4);
            // The column span is set after adding, because the two-index Add places the view in a
            // single cell.
            Grid.SetColumnSpan(detailLabel, 2);
            // Uses IsNullOrEmpty, unlike the PM and inspection methods, so a whitespace-only
            // assignee still adds row 5.
            if (!string.IsNullOrEmpty(VM.AssignedTo))
            {
                talrarelLabel detailLabel2 = new talrarelLabel { Text = VM.AssignedTo };
                SecondaryInfoGrid.Children.Add(detailLabel2, 0, 5);
                Grid.SetColumnSpan(detailLabel2, 2);
            }
        }

        /// <summary>
        /// Fills the cell for a PM task: the equipment name and description are the main lines, and
        /// the secondary grid shows recurrence, status, scheduled date, due date and the assignee.
        /// </summary>
        private void OnBindingContextChangedPM()
        {
            //CategoryAndButton
            this.Category.Text = VM.Category;
            // Calls Equals on the category, so this branch expects a non-null category.
            if (VM.Category.Equals(CATEGORY_HVAC))
            {
                CategoryIcon.Source = "icon_hvac.png";
            }
            else if (VM.Category.Equals(CATEGORY_PLUMBING))
            {
                CategoryIcon.Source = "icon_plumbing.png";
            }
            else if (VM.Category.Equals(CATEGORY_ELECTRICAL))
            {
                CategoryIcon.Source = "icon_electrical.png";
            }
            else
            {
                CategoryIcon.Source = "icon_wrench.png";
            }

            // PM tasks show no subcategory, so any text left from a previous bind is cleared and
            // the line is hidden.
            Subcategory.Text = "";
            Subcategory.IsVisible = false;

            //Handle "Action" button logic
            if (VM.Status.Equals(STATUS_COMPLETED) || VM.Status.Equals(STATUS_CANCELED))
            {
                ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                ActionButton.Text = LocalizationResources.Locale.view;
            }
            else if (VM.IsAssignedToMe)
            {
                if (VM.HasStarted)
                {
                    ActionButton.BackgroundColor = Color.FromHex("#1fc281");
                    ActionButton.Text = LocalizationResources.Locale.cntinue;
                }
                else
                {
                    ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                    ActionButton.Text = LocalizationResources.Locale.start;
                }
            }
            else
            {
                ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                ActionButton.Text = LocalizationResources.Locale.view;
            }

            //Main Layout
            IdLabel.Text = VM.Id.ToString();
            PrimaryLabel.Text = VM.PMEquipmentName;
            SecondaryLabel.Text = VM.PMEquipmentDescription;
            // Shows the description line only when it has non-blank text.
            SecondaryLabel.IsVisible = !string.IsNullOrWhiteSpace(VM.PMEquipmentDescription);

            PropertyLabel.Text = $"{VM.PropertyName}{(string.IsNullOrWhiteSpace(VM.PropertyCode) ? "" : " (" + VM.PropertyCode + ")")}";
            var property = SetupDAL.GetProperty(VM.PropertyId);
            if (property != null && !string.IsNullOrWhiteSpace(property.Notebook))
            {
                if (!PropertyNameStack.Children.Contains(NotebookIcon))
                {
                    PropertyNameStack.Children.Add(NotebookIcon);
                }
            }
            else
            {
                if (PropertyNameStack.Children.Contains(NotebookIcon))
                {
                    PropertyNameStack.Children.Remove(NotebookIcon);
                }
            }


            if (!string.IsNullOrWhiteSpace(VM.PropertyDetails))
            {
                PropertyDetailLabel.Text = VM.PropertyDetails;
                PropertyDetailLabel.IsVisible = true;
            }
            else
            {
                PropertyDetailLabel.Text = "";
                PropertyDetailLabel.IsVisible = false;
            }

            if (!string.IsNullOrWhiteSpace(VM.PropertySecondaryDetails))
            {
                PropertySecondaryDetailLabel.Text = VM.PropertySecondaryDetails;
                PropertySecondaryDetailLabel.IsVisible = true;
            }
            else
            {
                PropertySecondaryDetailLabel.Text = "";
                PropertySecondaryDetailLabel.IsVisible = false;
            }

            //Secondary Layout
            var recurrenceLabel = new talrarelLabel { Text = VM.PMRecurrenceNames };
            // Row 0 spans both columns and holds the recurrence names.
            SecondaryInfoGrid.Children.Add(recurrenceLabel, 0, 0);
            Grid.SetColumnSpan(recurrenceLabel, 2);

            // Rows 1 and 2 hold status in column 0 and the scheduled date in column 1; a null date
            // shows as empty text.
            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.status }, 0, 1);
            SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.Status }, 0, 2);


            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.status_scheduled }, 1, 1);
            SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.ScheduledDate != null ? ((System.DateTime)VM.ScheduledDate).ToString("d", CultureInfo.CurrentUICulture) : "" }, 1, 2);

            // Rows 3 and 4 hold the due date in column 0, with no overdue styling here, unlike
            // work orders.
            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.due }, 0, 3);
            SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.DueDate != null ? ((System.DateTime)VM.DueDate).ToString("d", CultureInfo.CurrentUICulture) : "" }, 0, 4);

            //if not empty, add assigned to to its own row
            if (!string.IsNullOrWhiteSpace(VM.AssignedTo))
            {
                // Add(view, left, right, top, bottom) with 0, 2, 5, 6 covers columns 0 to 1 in row
                // 5, so the assignee spans the full width.
                SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.AssignedTo }, 0, 2, 5, 6);
            }
        }

        /// <summary>
        /// Fills the cell for a commercial inspection: the template name is the main line. The
        /// secondary grid shows status, scheduled date and, if set, the assignee.
        /// </summary>
        private void OnBindingContextChangedInspection()
        {
            //CategoryAndButton
            this.Category.Text = VM.Category;
            if (VM.Category.Equals(CATEGORY_HVAC))
            {
                CategoryIcon.Source = "icon_hvac.png";
            }
            else if (VM.Category.Equals(CATEGORY_PLUMBING))
            {
                CategoryIcon.Source = "icon_plumbing.png";
            }
            else if (VM.Category.Equals(CATEGORY_ELECTRICAL))
            {
                CategoryIcon.Source = "icon_electrical.png";
            }
            else
            {
                CategoryIcon.Source = "icon_wrench.png";
            }

            // Inspections show no subcategory, so it is cleared and hidden.
            Subcategory.Text = "";
            Subcategory.IsVisible = false;

            //Handle "Action" button logic
            if (VM.Status.Equals(STATUS_COMPLETED) || VM.Status.Equals(STATUS_CANCELED))
            {
                ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                ActionButton.Text = LocalizationResources.Locale.view;
            }
            else if (VM.IsAssignedToMe)
            {
                if (VM.HasStarted)
                {
                    ActionButton.BackgroundColor = Color.FromHex("#1fc281");
                    ActionButton.Text = LocalizationResources.Locale.cntinue;
                }
                else
                {
                    ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                    ActionButton.Text = LocalizationResources.Locale.start;
                }
            }
            else
            {
                ActionButton.BackgroundColor = Color.FromHex("#2991cd");
                ActionButton.Text = LocalizationResources.Locale.view;
            }

            //Main Layout
            IdLabel.Text = VM.Id.ToString();
            PrimaryLabel.Text = VM.CommInspectionTemplateName;
            // Inspections have no secondary line, so it is hidden even if a previous PM bind
            // showed it.
            SecondaryLabel.IsVisible = false;

            PropertyLabel.Text = $"{VM.PropertyName}{(string.IsNullOrWhiteSpace(VM.PropertyCode) ? "" : " (" + VM.PropertyCode + ")")}";
            var property = SetupDAL.GetProperty(VM.PropertyId);
            if (property != null && !string.IsNullOrWhiteSpace(property.Notebook))
            {
                if (!PropertyNameStack.Children.Contains(NotebookIcon))
                {
                    PropertyNameStack.Children.Add(NotebookIcon);
                }
            }
            else
            {
                if (PropertyNameStack.Children.Contains(NotebookIcon))
                {
                    PropertyNameStack.Children.Remove(NotebookIcon);
                }
            }

            if (!string.IsNullOrWhiteSpace(VM.PropertyDetails))
            {
                PropertyDetailLabel.Text = VM.PropertyDetails;
                PropertyDetailLabel.IsVisible = true;
            }
            else
            {
                PropertyDetailLabel.Text = "";
                PropertyDetailLabel.IsVisible = false;
            }

            if (!string.IsNullOrWhiteSpace(VM.PropertySecondaryDetails))
            {
                PropertySecondaryDetailLabel.Text = VM.PropertySecondaryDetails;
                PropertySecondaryDetailLabel.IsVisible = true;
            }
            else
            {
                PropertySecondaryDetailLabel.Text = "";
                PropertySecondaryDetailLabel.IsVisible = false;
            }

            // Row 0 holds the captions and row 1 the values: status in column 0 and the scheduled
            // date in column 1.
            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.status }, 0, 0);
            SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.Status }, 0, 1);

            SecondaryInfoGrid.Children.Add(new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.status_scheduled }, 1, 0);
            SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.ScheduledDate != null ? ((System.DateTime)VM.ScheduledDate).ToString("d", CultureInfo.CurrentUICulture) : "" }, 1, 1);

            //if not empty, add assigned to to its own row
            if (!string.IsNullOrWhiteSpace(VM.AssignedTo))
            {
                // Covers columns 0 to 1 in row 2, so the assignee spans the full width directly
                // under the status and date values.
                SecondaryInfoGrid.Children.Add(new talrarelLabel { Text = VM.AssignedTo }, 0, 2, 2, 3);
            }
        }


        /// <summary>
        /// Runs whenever the cell gets a new binding context, including when the same cell is
        /// reused for another item. It resets the per-item views and then dispatches by item type.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Calls the base implementation first so that the framework's binding-context handling
            // runs before the cell reads BindingContext.
            base.OnBindingContextChanged();

            //Clear Secondary Layout
            SecondaryInfoGrid.Children.Clear();
            // Removes any remaining children one at a time, so the grid is empty before a fill
            // method adds its views.
            while (SecondaryInfoGrid.Children.Count > 0)
            {
                SecondaryInfoGrid.Children.RemoveAt(0);
            }

            // If the context is not a WorkloadItemVM, VM becomes null and only the secondary grid
            // is changed.
            VM = BindingContext as WorkloadItemVM;
            if (VM != null)
            {
                // Hiding the origin row here lets the work-order method show it only when needed,
                // and leaves it hidden for PM and inspection items.
                OriginStack.IsVisible = false;
                // A PointerType other than these three leaves the secondary grid empty and does
                // not change the fixed labels.
                if (VM.PointerType == PointerTypeEnum.WorkOrder)
                {
                    OnBindingContextChangedWO();
                }
                else if (VM.PointerType == PointerTypeEnum.PM)
                {
                    OnBindingContextChangedPM();
                }
                else if (VM.PointerType == PointerTypeEnum.CommInspection)
                {
                    OnBindingContextChangedInspection();
                }
            }

        }
    }
}
