using Xamarin.Forms;

namespace TALRAREL.Mobile.Interfaces
{
    /// <summary>
    /// Camera result.
    /// </summary>
    public class CameraResult
    {
        /// <summary>
        /// Gets or sets the picture.
        /// </summary>
        /// <value>The picture.</value>
        public ImageSource Picture { get; set; }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

    }
}
