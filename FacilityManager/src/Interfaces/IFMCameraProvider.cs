/*
 * Takes a picture asynchronously and returns a named file's content as base64.
 */
using System.Threading.Tasks;

namespace FacilityManager.Interfaces
{
    public interface IFMCameraProvider
    {
        Task<FMCameraResult> TakePicture();
        string GetFileBase64String(string fileName);
    }
}
