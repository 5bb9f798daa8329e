/*
 * Distinct request codes that tag activity launches and choose which branch handles each result.
 */
namespace FacilityManager.Droid.Utils
{
  public enum ActivityRequestCodeEnum
  {
    AttachmentRequestCode = 22000,
    CameraImage = 22001,
    GalleryImage = 22002
  }
}
