// Stand-in for the Android host (Mono.Android), namespace Android.Provider: the media store's actions and
// collection URIs, document URIs ("content://<authority>/document/<id>") and the settings action.
using System;
using Android.Content;

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }

    public static class DocumentsContract
    {
        /// <summary>
        /// The context is ignored, so any content URI with a document path counts; Android also
        /// requires the authority to be an installed documents provider and the path to have
        /// exactly 2 or 4 segments.
        /// </summary>
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            return uri != null && "content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase) && DocumentId(uri) != null;
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            return DocumentId(documentUri) ?? throw new ArgumentException("Invalid URI: " + documentUri);
        }

        // ".../document/<id>" or ".../tree/<tree id>/document/<id>"
        private static string DocumentId(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (segments.Count >= 2 && segments[0] == "document")
                return segments[1];
            if (segments.Count >= 4 && segments[0] == "tree" && segments[2] == "document")
                return segments[3];
            return null;
        }
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    /// <summary>
    /// Imported with "using static" by FacilityManager.Droid; nothing of it is used.
    /// </summary>
    public class CallLog : Java.Lang.Object
    {
    }
}
