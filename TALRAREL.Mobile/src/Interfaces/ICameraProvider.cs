/*
 * Platform contract for getting an image from the gallery or the camera asynchronously, plus
 * Close.
 */
using System.Threading.Tasks;

namespace TALRAREL.Mobile.Interfaces
{
    public interface ICameraProvider
    {
        Task<CameraResult> ShowGallery();
        Task<CameraResult> TakePicture();

        void Close();
    }
}
