/*
 * Edits a work order's user-defined fields. The constructor reads the mobile default options and,
 * for each selected option, adds a label, a star when required, and either a 30-character entry or
 * a picker prefilled from the work order. Controls are kept by option index, and saving reads the
 * options again, so index i must mean the same option at both times. Save checks required values,
 * writes them into the work order, saves it, then raises UDFsUpdated and pops the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Models;
using FacilityManager.Utils;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using FacilityManager.LocalizationResources;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ScrollView = Xamarin.Forms.ScrollView;

namespace FacilityManager.Pages
{
    public class WOUDFPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Raised with the work order's field array after a successful save, or at once when there
        /// are no options.
        /// </summary>
        public event EventHandler<UDFUpdatedEventArgs> UDFsUpdated;

        /// <summary>
        /// Created on first use and reused for the page's lifetime; DAL below works the same way.
        /// </summary>
        SetupDAL mSetupDAL;
        SetupDAL SetupDAL
        {
            get
            {
                if (mSetupDAL == null)
                {
                    mSetupDAL = new SetupDAL();
                }
                return mSetupDAL;
            }
        }

        WorkOrderDAL mDAL;
        WorkOrderDAL DAL
        {
            get
            {
                if (mDAL == null)
                {
                    mDAL = new WorkOrderDAL();
                }
                return mDAL;
            }
        }

        long mWOId;

        /// <summary>
        /// Loaded by mWOId on first access, which happens while the constructor builds controls;
        /// the same instance is then edited and saved.
        /// </summary>
        WorkOrder mWO;
        WorkOrder WO
        {
            get
            {
                if (mWO == null)
                {
                    mWO = DAL.GetWorkOrder(mWOId);
                }
                return mWO;
            }
        }

        /// <summary>
        /// Keyed by index in UDFOptions, not screen position; unselected options have no entry.
        /// </summary>
        Dictionary<int, View> mUserDefinedFields;
        Button mSaveButton;

        talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                return Theme.talrarelStyle;
            }
        }

        public WOUDFPage(long woId)
        {
            Title = Locale.genInfo;
            Padding = new Thickness(0, 0, 0, 0);
            On<iOS>().SetUseSafeArea(true);

            mWOId = woId;
            mUserDefinedFields = new Dictionary<int, View>();

            var stackMain = new talrarelStackLayout()
            {
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Orientation = StackOrientation.Vertical,
                Spacing = 10
            };

            MobileDefaultOptions mdo = SetupDAL.GetMobileDefaultOptions();

            // When the options or their list are missing, only the save button appears.
            if (mdo != null && mdo.UDFOptions != null)
            {
                // i indexes both UDFOptions and WO.UserDefinedFields, so the array needs at least
                // as many entries as there are options. Example: option 2 selected as a text box
                // puts an FMEntry holding UserDefinedFields[2] under key 2.
                for (int i = 0; i < mdo.UDFOptions.Count; i++)
                {
                    var udf = mdo.UDFOptions[i];

                    if (udf.isSelected)
                    {
                        var lblUDFText = new talrarelLabel
                        {
                            Text = udf.UDFText,
                            LabelType = TALRAREL.Mobile.Utils.LabelTypes.SectionSubTitle
                        };

                        var stackUDFText = new talrarelStackLayout
                        {
                            Orientation = StackOrientation.Horizontal
                        };
                        stackUDFText.Children.Add(lblUDFText);

                        // Required options get a star in the theme's warning color next to the
                        // label.
                        if (udf.isRequired)
                        {
                            stackUDFText.Children.Add(new talrarelLabel
                            {
                                Text = "*",
                                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning),
                            });
                        }

                        stackMain.Children.Add(stackUDFText);

                        if (udf.isTextBox)
                        {
                            var entUDF = new FMEntry
                            {
                                MaxLength = 30,
                                Text = WO.UserDefinedFields[i]
                            };
                            mUserDefinedFields.Add(i, entUDF);
                            stackMain.Children.Add(entUDF);
                        }
                        else
                        {
                            // The picker's choices come from the option's list, and the stored
                            // value becomes the selection.
                            var pickerFriends = new talrarelPicker
                            {
                                ItemsSource = udf.UDFListItems,
                                SelectedItem = WO.UserDefinedFields[i]
                            };
                            mUserDefinedFields.Add(i, pickerFriends);
                            stackMain.Children.Add(pickerFriends);
                        }
                    }
                }
            }

            mSaveButton = new talrarelButton()
            {
                IsPrimary = true,
                Text = Locale.save
            };
            mSaveButton.Clicked += SaveBtnClicked;

            var btnFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1f,
                Content = mSaveButton
            };

            // The scroll view fills the remaining height so the framed save button stays below it.
            var buttonStack = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                Children = { new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Content = stackMain }, btnFrame }
            };

            Content = buttonStack;
        }

        async void SaveBtnClicked(object sender, EventArgs e)
        {
            try
            {
                // Disabled against double taps; finally re-enables it on every exit, including the
                // early returns.
                mSaveButton.IsEnabled = false;

                // Read again rather than reused from the constructor; a selected option without a
                // control from construction time would throw on lookup.
                MobileDefaultOptions mdo = SetupDAL.GetMobileDefaultOptions();

                // With a null or empty list nothing is saved, yet UDFsUpdated still fires and the
                // page closes.
                if (mdo.UDFOptions != null && mdo.UDFOptions.Count > 0)
                {
                    for (int i = 0; i < mdo.UDFOptions.Count; i++)
                    {
                        var udf = mdo.UDFOptions[i];

                        if (udf.isSelected)
                        {
                            var udfValue = "";

                            if (udf.isTextBox)
                            {
                                // The cast is to talrarelEntry while the page creates FMEntry, so
                                // FMEntry must derive from talrarelEntry or this throws.
                                udfValue = ((talrarelEntry)(mUserDefinedFields[i])).Text;
                            }
                            else
                            {
                                udfValue = ((talrarelPicker)(mUserDefinedFields[i])).SelectedItem;
                            }

                            // Whitespace counts as empty. The return leaves earlier fields already
                            // written to WO in memory but unsaved: with options 0 and 3 selected
                            // and 3 required but blank, field 0 is updated and nothing is saved.
                            if (udf.isRequired && string.IsNullOrWhiteSpace(udfValue))//Check if required UDF has some value
                            {
                                await DisplayAlert(Locale.err_err, udf.UDFText + " " + Locale.required, Locale.ok);
                                return;
                            }

                            // Optional fields are stored as entered, blank included.
                            WO.UserDefinedFields[i] = udfValue;
                        }
                    }

                    var response = await DAL.SaveWorkOrder(WO, true, false); //Don't sync the changelog since we haven't logged any tasks. Also, no need to refresh the App's data as we are just updating the UDFs
                    // An expired login sends the user to the root page without raising
                    // UDFsUpdated.
                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await this.Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Item == null)
                    {
                        // A null Item is a failed save; the page stays open showing the error.
                        await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                        return;
                    }
                }

                UDFsUpdated?.Invoke(this, new UDFUpdatedEventArgs(WO.UserDefinedFields));
                await this.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                mSaveButton.IsEnabled = true;
            }
        }
    }
}
