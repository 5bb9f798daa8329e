using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Toast and validation shared by the framework pages and views.
    /// </summary>
    public static class talrarelBase
    {
        #region Toast

        /// <summary>
        /// Shows the toast at the bottom of the framework page that holds host, over its content,
        /// for talrarelConfigurations.ToastDuration seconds or until it is tapped. A host that is
        /// not on a framework page gets the platform toast.
        /// </summary>
        public static async void DisplayToast(View host, string ToastMessage, ToastType type, string ToastHeading)
        {
            Grid layer = GetPageLayer(host);

            if (layer == null)
            {
                talrarelToast.ShowToast(type, ToastHeading, ToastMessage, TimeSpan.FromSeconds(talrarelConfigurations.ToastDuration));
                return;
            }

            talrarelStackLayout msgBox = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = Util.GetThickness("15.5.15.5"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = Device.Idiom == TargetIdiom.Phone ? LayoutOptions.FillAndExpand : LayoutOptions.Center,
                Spacing = 10
            };

            talrarelStackLayout msgTextLayout = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 0
            };

            talrarelLabel toastMessageLabel = new talrarelLabel()
            {
                Text = ToastMessage,
                LabelType = LabelTypes.ItemSubTitle,
                TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor)
            };

            talrarelIcon toastIcon = new talrarelIcon("FontAwesome.otf")
            {
                IconBackgroundColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                IconColor = toastMessageLabel.TextColor,
                IconSize = toastMessageLabel.FontSize * 2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The heading line is left out when there is no heading.
            if (!string.IsNullOrEmpty(ToastHeading))
            {
                msgTextLayout.Children.Add(new talrarelLabel()
                {
                    Text = ToastHeading,
                    LabelType = LabelTypes.ItemTitle,
                    TextColor = toastMessageLabel.TextColor
                });
            }
            msgTextLayout.Children.Add(toastMessageLabel);

            switch (type)
            {
                case ToastType.Information:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    toastIcon.Icon = IconSet.md_Info_Outline;
                    break;
                case ToastType.Success:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
                    toastIcon.Icon = IconSet.md_Check_Circle;
                    break;
                case ToastType.Warning:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);
                    toastIcon.Icon = IconSet.fa_ExclamationTriangle;
                    break;
                case ToastType.Error:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    toastIcon.Icon = IconSet.fa_Exclamation;
                    break;
                default:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.ScreenBackground);
                    toastIcon.Icon = IconSet.talrarel_Caldanex;
                    break;
            }

            msgBox.Children.Add(toastIcon);
            msgBox.Children.Add(msgTextLayout);

            TapGestureRecognizer msgTapped = new TapGestureRecognizer();
            msgTapped.Tapped += (sender, e) =>
            {
                layer.Children.Remove(msgBox);
            };
            msgBox.GestureRecognizers.Add(msgTapped);

            // Added last, so it is drawn over the content and any open menu.
            layer.Children.Add(msgBox);

            await Task.Delay(talrarelConfigurations.ToastDuration * 1000);

            Device.BeginInvokeOnMainThread(() =>
            {
                layer.Children.Remove(msgBox);
            });
        }

        /// <summary>
        /// The layer grid of the framework page that holds view, or null when there is none.
        /// </summary>
        static Grid GetPageLayer(Element view)
        {
            Element element = view;
            while (element != null)
            {
                if (element is talrarelBaseContentPage page)
                {
                    return page.PageLayers;
                }
                element = element.Parent;
            }
            return null;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks every visible input on the page: a required input must have a value, and the
        /// messages an input collected while it was edited count as failures. All failures are
        /// shown together in one error toast.
        /// </summary>
        /// <returns>True if all validations have passed.</returns>
        public static bool ValidateControls(Page page)
        {
            List<string> messages = new List<string>();

            CollectErrorMessages(page, messages);

            if (messages.Count > 0)
            {
                DisplayToast((page as ContentPage)?.Content, string.Join(Environment.NewLine, messages), ToastType.Error, "");
                return false;
            }
            return true;
        }

        static void CollectErrorMessages(Element element, List<string> messages)
        {
            // Hidden controls, and everything inside a hidden layout, are not checked.
            if (element is VisualElement visualElement && !visualElement.IsVisible)
                return;

            if (element is talrarelBaseInput input)
            {
                if (input.IsRequired && string.IsNullOrWhiteSpace(input.Value))
                {
                    messages.Add(input.Caption + " is required.");
                }
                messages.AddRange(input.ErrorMessages);
            }

            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                CollectErrorMessages(child, messages);
            }
        }

        #endregion
    }
}
