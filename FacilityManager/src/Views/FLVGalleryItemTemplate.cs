/*
 * A gallery tile that shows a gray-backed 100 by 100 thumbnail for an Attachment. The constructor
 * builds the single-cell grid and its image once. On each binding, the attachment's file name
 * picks the kind of preview: decoded image data, or a fixed icon for images without data, for
 * files, and for everything else.
 */
using System;
using System.IO;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;

namespace FacilityManager.Views
{
    class FLVGalleryItemTemplate : Grid
    {
        private readonly Image thumbnailImage;

        public FLVGalleryItemTemplate()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Margin = 5.0;

            BackgroundColor = Color.Gray;

            // Aspect.Fill stretches the picture to the full square, even when its proportions
            // differ.
            thumbnailImage = new Image { HeightRequest = 100, WidthRequest = 100, Aspect = Aspect.Fill };

            Children.Add(thumbnailImage, 0, 0);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context that is not an Attachment leaves the previous thumbnail in place.
            var mVM = this.BindingContext as Attachment;
            if (mVM != null)
            {
                var attType = DataFormat.GetAttachmentTypeFromFilename(mVM.FileName);
                if (attType == AttachmentTypeEnum.Image)
                {
                    if (!string.IsNullOrEmpty(mVM.Data))
                    {
                        // The factory decodes the Base64 data into a new stream each time the
                        // image source requests it.
                        thumbnailImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(mVM.Data)));
                    }
                    else
                    {
                        thumbnailImage.Source = "icon_image_active.png";
                    }
                }
                else if (attType == AttachmentTypeEnum.File)
                {
                    thumbnailImage.Source = "icon_note_active.png";
                }
                else
                {
                    thumbnailImage.Source = "icon.png";
                }
            }
        }
    }
}
