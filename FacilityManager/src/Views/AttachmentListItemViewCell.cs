/*
 * Lays out one list row for an Attachment. A padded vertical stack holds a one-column, three-row
 * grid, and the file name sits in its first row. Each change of binding context copies the
 * attachment's name and description into the labels.
 */
using FacilityManager.Models;
using Xamarin.Forms;

namespace FacilityManager.Views
{
    public class AttachmentListItemViewCell : ViewCell
    {
        public const string ACTION_CLICKED = "ACTION_CLICKED";
        /// <summary>
        /// Holds the binding context cast to Attachment. It is null when the context is missing or
        /// of another type.
        /// </summary>
        Attachment attachment;
        Label FileName;
        Label Description;

        public AttachmentListItemViewCell()
        {
            StackLayout CellWrapper = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing=10,
                Padding = 20
            };

            Grid Container = new Grid()
            {
                ColumnDefinitions = {
                    new ColumnDefinition {
                       // Star width lets the single column take the whole row width.
                       Width = GridLength.Star
                    }
                },
                RowDefinitions = {
                    new RowDefinition{Height=GridLength.Auto},
                    new RowDefinition{Height=GridLength.Auto},
                    new RowDefinition{Height=GridLength.Auto}
                },
                RowSpacing = 2
            };

            FileName = new Label() { TextColor= Color.Black, FontSize = 18 };
            Description = new Label() { TextColor = Color.Gray, FontSize = 12 };

            Container.Children.Add(FileName, 0, 0);
            CellWrapper.Children.Add(Container);
            View = CellWrapper;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            attachment = BindingContext as Attachment;
            // When the context is not an Attachment, the labels keep the text from the previous
            // binding.
            if (attachment != null)
            {
                FileName.Text = attachment.FileName;
                Description.Text = attachment.Description;
            }
        }
   }
}
