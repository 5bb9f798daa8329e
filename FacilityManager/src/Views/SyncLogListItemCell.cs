/*
 * Renders one synchronisation log entry as a padded row of three labels: a status glyph, a
 * bracketed timestamp and the message. The labels are filled in code whenever the binding context
 * changes rather than through bindings, with the glyph and its theme colour chosen by whether the
 * sync succeeded.
 */
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Theme = TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Views
{
    public class SyncLogListItemCell : ViewCell
    {
        public const string ACTION_CLICKED = "ACTION_CLICKED";

        /// <summary>
        /// Holds the current binding context cast to SyncLogVM, or null when it is anything else.
        /// </summary>
        SyncLogVM log;

        Label SuccessIcon;
        Label TimeStamp;
        Label Message;

        public SyncLogListItemCell()
        {
            StackLayout logLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Padding = new Thickness(20)
            };
            // Three auto-width columns place icon, timestamp and message side by side in a single
            // row.
            Grid logText = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                },
                RowSpacing = 2,
            };

            // Icon-font family so the status text renders as a glyph.
            SuccessIcon = new Label
            {
                FontSize = 12,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
            };

            TimeStamp = new Label
            {
                FontSize = 12,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };

            Message = new Label
            {
                FontSize = 12,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };

            logText.Children.Add(SuccessIcon, 0, 0);
            logText.Children.Add(TimeStamp, 1, 0);
            logText.Children.Add(Message, 2, 0);

            logLayout.Children.Add(logText);
            View = logLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context that is not a SyncLogVM leaves all three labels showing their previous
            // values.
            log = BindingContext as SyncLogVM;
            if (log != null)
            {
                var colors = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors;

                // Date and time use the current culture's short date and long time patterns, e.g.
                // "[3/4/2024 2:05:09 PM]:" under en-US.
                TimeStamp.Text = $"[{log.TimeStamp.ToShortDateString()} {log.TimeStamp.ToLongTimeString()}]:";
                Message.Text = log.Message;
                // Success and failure each set both colour and glyph, so a reused cell never keeps
                // the other state's look.
                if (log.WasSuccess)
                {
                    SuccessIcon.TextColor = Xamarin.Forms.Color.FromHex(colors.Success);
                    SuccessIcon.Text = "\uF00C";
                }
                else
                {
                    SuccessIcon.TextColor = Xamarin.Forms.Color.FromHex(colors.Danger);
                    SuccessIcon.Text = "\uF00D";
                }
            }

        }

    }
}
