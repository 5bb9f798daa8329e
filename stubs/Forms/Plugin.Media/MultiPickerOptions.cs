// Stand-in for Plugin.Media's MultiPickerOptions (Xam.Plugin.Media), not served by any registry.
namespace Plugin.Media.Abstractions
{
    public class MultiPickerOptions
    {
        /// <summary>
        /// The most photos the picker offers to return; 0 leaves it to the picker.
        /// </summary>
        public int MaximumImagesCount { get; set; }
    }
}
