using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Gets one picture through the platform's camera provider; Picture and FilePath stay null
    /// when the user cancels.
    /// </summary>
    public class talrarelCamera
    {
        public ImageSource Picture { get; private set; }

        public string FilePath { get; private set; }

        public talrarelCamera()
        {
        }

        public async Task ShowGallery()
        {
            SetResult(await DependencyService.Get<ICameraProvider>().ShowGallery());
        }

        public async Task TakePicture()
        {
            SetResult(await DependencyService.Get<ICameraProvider>().TakePicture());
        }

        private void SetResult(CameraResult result)
        {
            Picture = result?.Picture;
            FilePath = result?.FilePath;
        }
    }
}
