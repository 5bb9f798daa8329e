/*
 * Loads one attachment by ID and exposes its filename and data as the bindable properties Uri and
 * Data, or replaces the content with a no-data label. AttachmentID must be set before Att is first
 * read, because Att fetches once and then caches.
 */
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using TALRAREL.Mobile.Views;

namespace FacilityManager.Pages
{
    public class AttachmentPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Holds the attachment's data as a string, copied from Att.Data.
        /// </summary>
        public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(string), typeof(AttachmentPage));
        public string Data
        {
            get { return (string)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(AttachmentPage));
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        AttachmentDAL dal;
        private AttachmentDAL DAL
        {
            get
            {
                if (dal == null)
                    dal = new AttachmentDAL();
                return dal;
            }
        }

        long AttachmentID;
        Attachment att;
        /// <summary>
        /// Fetches on first read using the current AttachmentID, then returns the cached object
        /// even if AttachmentID changes later.
        /// </summary>
        private Attachment Att
        {
            get
            {
                if (att == null)
                    att = DAL.GetAttachment(AttachmentID);
                return att;
            }
        }

        private void loadAttachment(long attachmentID)
        {
            // Must come before the first Att read below, or the fetch uses ID 0.
            AttachmentID = attachmentID;
            // An empty filename, or data that is null or empty, gives the no-data label; Uri and
            // Data then stay unset.
            if (String.IsNullOrEmpty(Att.FileName) || Att.Data == null || Att.Data.Length == 0)
            {
                StackLayout noContent = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = Locale.noData
                        }
                    }
                };

                Content = noContent;
                return;
            }

            Uri = Att.FileName;
            Data = Att.Data;
        }

        public AttachmentPage(long attachmentID) : base(0L, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;
            Content = new StackLayout();
            // Loading runs in the constructor, so the attachment is read as soon as the page is
            // created. The no-data notice it may set replaces the empty layout.
            loadAttachment(attachmentID);
        }
    }
}
