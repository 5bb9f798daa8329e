// Stand-in for Plugin.Media's platform implementation (Xam.Plugin.Media), not served by any registry. The
// photo gallery is the device's: it hands over the files picked through CrossMedia.DevicePhotoPicker.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        public bool IsPickPhotoSupported => CrossMedia.DevicePhotoPicker != null;

        /// <summary>
        /// Asks the device for photos; null when the user picks none (cancel).
        /// </summary>
        public async Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null, MultiPickerOptions pickerOptions = null)
        {
            var picker = CrossMedia.DevicePhotoPicker;
            if (picker == null)
                return null;

            int maximum = pickerOptions != null ? pickerOptions.MaximumImagesCount : 0;
            IEnumerable<string> paths = await picker(maximum);
            if (paths == null)
                return null;

            var files = new List<MediaFile>();
            foreach (string path in paths)
            {
                if (!string.IsNullOrEmpty(path))
                    files.Add(new MediaFile(Path.GetFullPath(path)));
            }
            return files.Count > 0 ? files : null;
        }
    }
}
