// Part of the device stand-in (the Android host's part): what covers the app's page, if anything: another
// app it started (a camera, a gallery, a viewer), the photo gallery of a photo pick, or a dialog.
using Android.App;
using Android.Host;

namespace AndroidDevice
{
    internal enum DeviceOverlayKind
    {
        ExternalActivity,
        PhotoPicker,
        Dialog
    }

    internal enum PhotoRequest
    {
        None,
        Camera,
        Gallery
    }

    internal sealed class DeviceOverlay
    {
        public DeviceOverlayKind Kind { get; set; }

        public StartedActivity Started { get; set; }

        public Dialog Dialog { get; set; }

        public int MaxPhotos { get; set; }
    }
}
