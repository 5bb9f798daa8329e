/*
 * Resizes image bytes to a width and height; FMPhotoRoll asks for 200×200.
 */
namespace FacilityManager.Interfaces
{
    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
