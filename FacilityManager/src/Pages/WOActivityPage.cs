/*
 * Lets the user move one work order to Request Reassignment, On Hold or Canceled, pick a reason
 * and save the change. The constructor picks the mode by comparing the header text with localized
 * strings, sets the new status on the cached work order at once, and builds a confirmation panel,
 * a details panel with a reason picker, and Save/Cancel buttons. The picker writes the chosen
 * reason into the same cached work order. Save checks the reason, settles any running punch-clock
 * labor, marks labor completed when reassigning, and persists through the DAL. On success it
 * raises OnDidActivity and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using static TALRAREL.Mobile.Utils.Theme;
using Picker = Xamarin.Forms.Picker;

namespace FacilityManager.Pages
{
    public class WOActivityPage : talrarelBaseContentPage
    {
        private const string STATUS_CANCELED = "Canceled";
        private const string STATUS_ON_HOLD = "On Hold";
        private const string STATUS_REQUEST_REASSIGNMENT = "Request Reassignment";

        private const string CAT_HVAC = "HVAC";
        private const string CAT_ELECTRICAL = "Electrical";
        private const string CAT_PLUMBING = "Plumbing";

        private talrarelButton SaveButton;
        private talrarelButton CancelButton;

        private WorkOrderDAL _dal;
        /// <summary>
        /// Created on first use and then reused for the page's lifetime.
        /// </summary>
        private WorkOrderDAL DAL => _dal ?? (_dal = new WorkOrderDAL());

        private WorkOrder _wo;
        /// <summary>
        /// Loaded once on first access using WOId, so WOId must be set before this property is
        /// first read (it is set in the constructor before any read). SaveBtnClicked reads the
        /// backing field _wo directly, which works only because the constructor has already touched
        /// WO.
        /// </summary>
        private WorkOrder WO => _wo ?? (_wo = DAL.GetWorkOrder(WOId));

        private SetupDAL _setupDAL;
        private SetupDAL SetupDAL => _setupDAL ?? (_setupDAL = new SetupDAL());

        private long WOId;
        /// <summary>
        /// Set from the matched status's Required flag; Save refuses to continue while this is true
        /// and no reason has been chosen.
        /// </summary>
        private bool ReasonRequired;

        /// <summary>
        /// Public delegate field rather than an event; it is invoked only after a successful save,
        /// carrying the work order returned by the DAL.
        /// </summary>
        public EventHandler<WOUpdatedEventArgs> OnDidActivity;

        private talrarelMobileStyleSheet _talrarelStyle;
        private talrarelMobileStyleSheet talrarelStyle => _talrarelStyle ?? (_talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle);

        public WOActivityPage(long woId, string headerText = "")
            : base(0L, "", "")
        {
            // An empty header falls back to the generic activity title, which matches none of the
            // mode branches below.
            if (headerText == "") headerText = LocalizationResources.Locale.woActivity;

            On<iOS>().SetUseSafeArea(true);

            WOId = woId;

            var confirmReason1 = ""; // reassign/hold confirm 1 text line
            var confirmReason2 = ""; // reassign/hold confirm 2 text line
            Status activityStatus = null;
            IList<string> reasonList = new List<string>();

            // The mode is chosen by exact equality with localized strings, so callers must pass
            // the same localized text. Any other header leaves the status untouched, the reason
            // list empty and ReasonRequired false.
            if (headerText == LocalizationResources.Locale.reassign)
            {
                confirmReason1 = LocalizationResources.Locale.confirm_requestReassign1;
                confirmReason2 = LocalizationResources.Locale.confirm_requestReassign2;

                // FirstOrDefault yields null when no configured status has this value; the reason
                // list then stays empty and the picker is disabled.
                activityStatus = SetupDAL.GetStatuses().Where(s => s.Value.Equals(STATUS_REQUEST_REASSIGNMENT)).FirstOrDefault();
                if (activityStatus != null) reasonList = activityStatus.Reasons;

                // The status change is made on the cached instance right away, before the user
                // confirms. It reaches storage only through SaveBtnClicked; Cancel just pops the
                // page.
                WO.Status = STATUS_REQUEST_REASSIGNMENT;
            }
            else if (headerText == LocalizationResources.Locale.setHold)
            {
                confirmReason1 = LocalizationResources.Locale.confirm_holdWO;

                activityStatus = SetupDAL.GetStatuses().Where(s => s.Value.Equals(STATUS_ON_HOLD)).FirstOrDefault();
                if (activityStatus != null) reasonList = activityStatus.Reasons;

                WO.Status = STATUS_ON_HOLD;
            }
            else if (LocalizationResources.Locale.cancelWO.Equals(headerText))
            {
                confirmReason1 = LocalizationResources.Locale.confirm_cancelWO;

                activityStatus = SetupDAL.GetStatuses().Where(s => s.Value.Equals(STATUS_CANCELED)).FirstOrDefault();
                if (activityStatus != null) reasonList = activityStatus.Reasons;

                WO.Status = STATUS_CANCELED;
            }

            // Example: an On Hold status with Required = true makes a reason mandatory. A missing
            // status, or one with Required = false, does not.
            ReasonRequired = activityStatus != null && activityStatus.Required;

            var confirmLabel1 = new talrarelLabel
            {
                LabelType = LabelTypes.PageTitle,
                Text = confirmReason1
            };

            var confirmLabel2 = new talrarelLabel
            {
                LabelType = LabelTypes.Default,
                Text = confirmReason2
            };

            var confirmStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { confirmLabel1, confirmLabel2 }
            };

            var confirmFrame = new talrarelFrame
            {
                BackgroundColor = Color.White,
                Content = confirmStack,
                Padding = 16,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            var detailsFrame = new talrarelFrame
            {
                BackgroundColor = Color.White,
                Padding = 16,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            var categoryLabel = new talrarelLabel
            {
                LabelType = LabelTypes.PageTitle,
                Text = WO.Category + " - " + WO.Subcategory
            };

            var imageView = new Image();
            Grid.SetColumn(imageView, 0);
            Grid.SetRow(imageView, 0);
            Grid.SetRowSpan(imageView, 2);

            // Known categories get their own icon, compared case-sensitively; any other category,
            // including null, gets the wrench icon.
            if (CAT_HVAC.Equals(WO.Category)) imageView.Source = "icon_hvac.png";
            else if (CAT_PLUMBING.Equals(WO.Category)) imageView.Source = "icon_plumbing.png";
            else if (CAT_ELECTRICAL.Equals(WO.Category)) imageView.Source = "icon_electrical.png";
            else imageView.Source = "icon_wrench.png";

            var categoryStackLayout = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { imageView, categoryLabel }
            };

            // Two equal-width columns. Row 0 holds the gray captions and row 1 the work order
            // number and property name beneath them.
            var infoGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 2,
                Padding = new Thickness(0, 20, 0, 0)
            };

            infoGrid.Children.Add(new Label { Text = LocalizationResources.Locale.woNum, Margin = new Thickness(5,5), TextColor = Color.Gray, FontSize = 14 }, 0, 0);
            infoGrid.Children.Add(new Label { Text = LocalizationResources.Locale.prop, Margin = new Thickness(5,5), TextColor = Color.Gray, FontSize = 14 }, 1, 0);

            var woLabel = new talrarelLabel
            {
                Text = WO.ID.ToString()
            };
            infoGrid.Children.Add(woLabel, 0, 1);

            var propLabel = new talrarelLabel
            {
                Text = WO.PropertyName
            };
            infoGrid.Children.Add(propLabel, 1, 1);

            var reasonTitle = new talrarelLabel
            {
                LabelType = LabelTypes.Default,
                Text = LocalizationResources.Locale.reason
            };

            // The picker is disabled when there are no reasons, so WO.Reason stays unset in that
            // case.
            var reasonPicker = new Picker
            {
                Title = LocalizationResources.Locale.select_reason,
                ItemsSource = reasonList as System.Collections.IList,
                IsEnabled = reasonList.Count > 0,
                Margin = new Thickness(5,5)
            };
            // On iOS the selection is committed when the picker is dismissed rather than while the
            // wheel is scrolling, so the handler below fires once per choice.
            reasonPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            // The selected reason is written straight into the cached work order that Save will
            // persist.
            reasonPicker.SelectedIndexChanged += (sender, e) => WO.Reason = reasonPicker.SelectedItem as string;

            var detailsGrid = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Children = { categoryStackLayout, infoGrid, reasonTitle, reasonPicker }
            };
            detailsFrame.Content = detailsGrid;

            SaveButton = new talrarelButton
            {
                IsPrimary = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                CornerRadius = 30,
                Padding = 20,
                Margin = 0,
                Text = LocalizationResources.Locale.save
            };
            SaveButton.Clicked += SaveBtnClicked;
            
            CancelButton = new talrarelButton
            {
                IsPrimary = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                CornerRadius = 30,
                Padding = 20,
                Margin = 0,
                Text = LocalizationResources.Locale.cancel
            };
            CancelButton.Clicked += CancelBtnClicked;

            var ButtonsLayout = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 0, 20, 0),
                Margin = 0,
                Spacing = 20,
                Children = { SaveButton, CancelButton }
            };

            // EndAndExpand pushes the button bar to the bottom of the vertical main stack.
            var saveCancelFrame = new talrarelFrame {
                Padding = 16,
                Margin = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Content = ButtonsLayout
            };

            var mainStack = new talrarelStackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { confirmFrame, detailsFrame, saveCancelFrame }
            };

            Content = mainStack;
        }

        /// <summary>
        /// Leaves the page without saving. The in-memory status set in the constructor remains on
        /// this page's cached work order.
        /// </summary>
        private async void CancelBtnClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void SaveBtnClicked(object sender, EventArgs e)
        {
            // Validation runs before the busy indicator is shown, so the alert appears on a
            // responsive page.
            if (ReasonRequired && string.IsNullOrWhiteSpace(WO.Reason))
            {
                await DisplayAlert(LocalizationResources.Locale.err_err, LocalizationResources.Locale.err_rsn_reasonReq, LocalizationResources.Locale.ok);
                return;
            }
            
            var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(null);

            try
            {
                // Punch-clock handling runs only when the disabling permission is not granted.
                if (!FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE"))
                {
                    // End active labor if there is any and was running for over a minute
                    var activeLabor = _wo.Labors.FirstOrDefault(l => l.ID < 0 && l.EmployeeId == FMSession.Employee.ID && l.ActualStartDateTime.HasValue && !l.ActualFinishDateTime.HasValue);
                    var now = DateTime.Now;
                    if (activeLabor != null)
                    {
                        // Entries running for at least a minute are closed at the current time;
                        // shorter ones are discarded below.
                        if (now.Subtract(activeLabor.ActualStartDateTime.Value).TotalMinutes >= 1)
                        {
                            activeLabor.ActualFinishDateTime = now;
                            // Quantity is elapsed hours rounded to two decimals. Example: 95
                            // minutes gives 95 / 60 = 1.5833, stored as 1.58.
                            activeLabor.Quantity = Convert.ToDouble(Decimal.Round((new decimal((activeLabor.ActualFinishDateTime.Value - activeLabor.ActualStartDateTime.Value).TotalMinutes) / 60), 2));

                            // Looks for an untimed placeholder for the same employee: no start or
                            // finish time, quantity of zero or less, not completed and not
                            // deleted.
                            var existingLabor = _wo.Labors.FirstOrDefault(l => !l.ActualStartDateTime.HasValue && !l.ActualFinishDateTime.HasValue && l.Quantity <= 0 && l.EmployeeId == FMSession.Employee.ID && !l.IsCompleted && !l.IsDeleted);
                            if (existingLabor != null)
                            {
                                // The timed values and skill move onto the placeholder, which is
                                // flagged modified so the save includes it. The active entry is
                                // then removed from the list and deleted through the DAL.
                                existingLabor.ActualStartDateTime = activeLabor.ActualStartDateTime;
                                existingLabor.ActualFinishDateTime = activeLabor.ActualFinishDateTime;
                                existingLabor.Quantity = activeLabor.Quantity;
                                existingLabor.IsModified = true;
                                existingLabor.SkillId = activeLabor.SkillId;
                                existingLabor.SkillName = activeLabor.SkillName;

                                _wo.Labors.Remove(activeLabor);
                                DAL.Delete(activeLabor);
                            }
                        }
                        else _wo.Labors.Remove(activeLabor);
                    }
                }
                
                // When reassigning, every labor line of the current employee is marked completed
                // before saving.
                if (STATUS_REQUEST_REASSIGNMENT.Equals(WO.Status))
                {
                    var employeeId = FMSession.Employee.ID;
                    foreach (var l in WO.Labors.Where(l => l.EmployeeId == employeeId))
                    {
                        l.IsCompleted = true;
                    }
                }
                
                // Saves the work order with its status, reason and labor changes; the result
                // carries the saved item, an error message and an authentication flag.
                var retWO = await DAL.SaveWorkOrder(WO, true, true);

                // The indicator is hidden before any alert so the dialog is not hidden behind it.
                activityIndicator.HideActivityIndicatorDialog();

                // An expired session sends the user back to the root page instead of showing a
                // save error.
                if (retWO.AuthenticationRequired)
                {
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // A null item means the save failed; the DAL's error message is shown and the page
                // stays open for another try.
                if (retWO.Item == null)
                {
                    await DisplayAlert(LocalizationResources.Locale.err_err, retWO.ErrorMessage, LocalizationResources.Locale.ok);
                    return;
                }

                await DisplayAlert(LocalizationResources.Locale.saved, "", LocalizationResources.Locale.ok);
                // Listeners are notified with the saved work order before the page is popped.
                OnDidActivity?.Invoke(this, new WOUpdatedEventArgs(retWO.Item));
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Any exception during labor handling or saving hides the indicator and shows its
                // message; the page stays open.
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
        }
    }
}
