/*
 * When an AttachmentPage is first attached, writes its base64 data to a temporary file named
 * "FMTempFile" plus the URI's extension under the app's external temp folder. It then launches a
 * chooser to view that file through a FileProvider URI with read permission granted, under the
 * attachment request code.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using FacilityManager.Droid.Renderers;
using FacilityManager.Droid.Utils;
using FacilityManager.Pages;
using FacilityManager.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Provider.CallLog;

[assembly: ExportRenderer(typeof(AttachmentPage), typeof(AttachmentPageRenderer))]
namespace FacilityManager.Droid.Renderers
{
    public class AttachmentPageRenderer : PageRenderer
    {
        /// <summary>
        /// Static and overwritten by each new renderer, so it holds the context of the most
        /// recently created one.
        /// </summary>
        private static Context MainContext;

        public AttachmentPageRenderer(Context context) : base(context)
        {
            MainContext = context;
        }

        private void StartAttachmentViewIntent(AttachmentPage page)
        {
            var data = Convert.FromBase64String(page.Data);
            // The extension of the page's Uri picks both the MIME type and the temp file name, so
            // viewing another file with the same extension overwrites the previous one.
            string extension = Path.GetExtension(page.Uri);
            string mimeType = DataFormat.GetMimeTypeFromExtension(extension);
            var file = new Java.IO.File(ExternalStorage.GetFMExternalStorageDirectory(Context), "FMTempFile" + extension);

            try
            {
                Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(file);
                fos.Write(data);
                fos.Close();
            }
            catch (Java.IO.IOException ioe)
            {
                throw ioe;
            }

            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(FileProvider.GetUriForFile(Context, Context.PackageName + ".fileprovider", file), mimeType);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);


            // Assumes the renderer's context is MainActivity; otherwise the cast throws, and
            // OnElementChanged swallows the exception.
            var mainActivity = (MainActivity)Context;
            mainActivity.StartActivityForResult(Intent.CreateChooser(intent, "Choose an application"), (int)ActivityRequestCodeEnum.AttachmentRequestCode);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Acts only when an element is attached for the first time, not when one replaces
            // another or is removed.
            if (e.OldElement != null || Element == null)
                return;

            try
            {
                AttachmentPage page = Element as AttachmentPage;
                // Needs non-empty data and a Uri. Any exception, including the rethrown IO error,
                // is swallowed, so the page then shows without opening a viewer.
                if (page.Data != null && page.Data.Length > 0 && !string.IsNullOrEmpty(page.Uri))
                    this.StartAttachmentViewIntent(page);
            }
            catch (Exception)
            {
            }
        }
    }
}
