/*
 * Lets the user pick up to ten photos from the device gallery through the Media plugin. Their file
 * paths come back as a multiple-selection FMCameraResult, or null when picking is unsupported or
 * nothing was chosen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FacilityManager.Interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace FacilityManager.Utils
{
    class FMGallery
    {
        public async Task<FMCameraResult> ChoosePhoto()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
                return null;

            var options = new MultiPickerOptions();
            // The same limit goes to the picker and is checked again after it returns. A larger
            // result, say 11 photos against 10, throws with the localized limit message.
            int maxCount = 10;
            options.MaximumImagesCount = maxCount;

            List<MediaFile> results = await CrossMedia.Current.PickPhotosAsync(null, options);
            // A cancelled pick gives null or an empty list, and both make the method return null.
            if (results == null || results.Count <= 0)
            {
                return null;
            }

            if (results.Count > maxCount)
            {
                throw new Exception(string.Format(LocalizationResources.Locale.maxPhotoCountValidation, maxCount));
            }

            List<string> paths = new List<string>();
            foreach (var media in results)
            {
                paths.Add(media.Path);
            }

            if (paths.Count > 0)
            {
                return new FMCameraResult
                {
                    FilePaths = paths,
                    IsMultiple = true
                };
            }
            else
            {
                return null;
            }
        }
    }
}
