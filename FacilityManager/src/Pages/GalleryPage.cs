/*
 * Shows the attachments of a work order, inspection detail or PM detail as a grid of template
 * cells and opens one when it is tapped. Each constructor loads attachment records through the
 * lazily created AttachmentDAL, filters them by the type worked out from each file name, and puts
 * them into MyCollection, the grid's item source. Tapping an item whose Data is already present
 * opens it at once. Otherwise the user is asked whether to download it, and on success the
 * downloaded record replaces the old one in MyCollection before the attachment page is pushed.
 */
using DLToolkit.Forms.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Views;

namespace FacilityManager.Pages {

#pragma warning disable RCS1170 // Use read-only auto-implemented property.
    public class GalleryPage : talrarelBaseContentPage {

        private AttachmentDAL dal;
        /// <summary>
        /// Backing list for the grid; the tap handler writes a downloaded record back into it, so
        /// the grid shows the updated item.
        /// </summary>
        private ObservableCollection<Attachment> MyCollection;

        /// <summary>
        /// Creates the AttachmentDAL on first use and reuses it after that, so the constructor and
        /// every later tap on this page share one instance.
        /// </summary>
        private AttachmentDAL DAL {
            get {
                if (dal == null)
                {
                    dal = new AttachmentDAL();
                }
                return dal;
            }
        }

        public GalleryPage(long workOrderID, AttachmentTypeEnum aType) : base() {

            // Keeps the grid inside the iOS safe area, while the zero padding lets the columns use
            // the full width.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Padding = 0;
            // Every attachment of the work order is loaded once, and the branches below only
            // filter this list; any type other than Image or File shows the whole list unfiltered.
            var attachments = DAL.GetAttachments(PointerTypeEnum.WorkOrder, workOrderID).ToList();
            if(aType== AttachmentTypeEnum.Image)
            {
                var attachItems = attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.Image).ToList();
                MyCollection = new ObservableCollection<Attachment>(attachItems);
            }
            else if(aType == AttachmentTypeEnum.File)
            {
                var attachItems = attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();
                MyCollection = new ObservableCollection<Attachment>(attachItems);
            }
            else
            {
                MyCollection = new ObservableCollection<Attachment>(attachments);
            }

            var templateView = new DataTemplate(typeof(Views.FLVGalleryItemTemplate));

            // Columns are at least 100 units wide, so the column count follows from the page
            // width; a 320-unit-wide page fits three columns.
            var FlowListView = new FlowListView {
                FlowColumnMinWidth = 100,
                HasUnevenRows = true,
                FlowColumnTemplate = templateView,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            FlowListView.FlowItemsSource = MyCollection;

            FlowListView.FlowItemTapped += FlowItemTapped;

            this.Content = FlowListView;

        }

        public GalleryPage(InspectionDetail detail, AttachmentTypeEnum aType) : base() {

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Padding = 0;
            // Unlike the work order constructor, any type other than Image or File throws here, so
            // this page never shows an unfiltered list.
            if(aType == AttachmentTypeEnum.Image)
            {
                var attachments = DAL.GetAttachments(PointerTypeEnum.CommInspectionDetail, detail.ID).ToList();
                var attachItems = attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.Image).ToList();
                MyCollection = new ObservableCollection<Attachment>(attachItems);
            }
            else if(aType == AttachmentTypeEnum.File)
            {
                var attachments = DAL.GetAttachments(PointerTypeEnum.CommInspectionDetail, detail.ID).ToList();
                var attachItems = attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();
                // In the File case, the attachments of the linked template detail are added
                // without filtering and placed ahead of the detail's own file attachments; with
                // two template attachments and one detail file, the grid holds three items,
                // template ones first.
                var templateAttItems = DAL.GetAttachments(PointerTypeEnum.CommInspectionTemplateDetail, detail.CommInspectionTemplateDetailId).ToList();
                templateAttItems.AddRange(attachItems);
                MyCollection = new ObservableCollection<Attachment>(templateAttItems);
            }
            else
            {
                throw new Exception(LocalizationResources.Locale.err_attachmentType);
            }

            var templateView = new DataTemplate(typeof(Views.FLVGalleryItemTemplate));

            var FlowListView = new FlowListView {
                FlowColumnMinWidth = 100,
                HasUnevenRows = true,
                FlowColumnTemplate = templateView,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            FlowListView.FlowItemsSource = MyCollection;

            FlowListView.FlowItemTapped += FlowItemTapped;

            this.Content = FlowListView;

        }

        /// <summary>
        /// Builds the page the same way as the inspection constructor, but uses the PM detail and
        /// PM template detail pointers.
        /// </summary>
        public GalleryPage(PMDetail detail, AttachmentTypeEnum aType) : base() {

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Padding = 0;
            if(aType == AttachmentTypeEnum.Image)
            {
                var attachments = DAL.GetAttachments(PointerTypeEnum.PMDetail, detail.ID).ToList();
                var attachItems = attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.Image).ToList();
                MyCollection = new ObservableCollection<Attachment>(attachItems);
            }
            else if(aType == AttachmentTypeEnum.File)
            {
                var attachments = DAL.GetAttachments(PointerTypeEnum.PMDetail, detail.ID).ToList();
                var attachItems = attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();
                var templateAttItems = DAL.GetAttachments(PointerTypeEnum.PMTemplateDetail, detail.PMTemplateDetailId).ToList();
                templateAttItems.AddRange(attachItems);
                MyCollection = new ObservableCollection<Attachment>(templateAttItems);
            }
            else
            {
                throw new Exception(LocalizationResources.Locale.err_attachmentType);
            }

            var templateView = new DataTemplate(typeof(Views.FLVGalleryItemTemplate));

            var FlowListView = new FlowListView {
                FlowColumnMinWidth = 100,
                HasUnevenRows = true,
                FlowColumnTemplate = templateView,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            FlowListView.FlowItemsSource = MyCollection;

            FlowListView.FlowItemTapped += FlowItemTapped;

            this.Content = FlowListView;

        }

        /// <summary>
        /// Is async void because it is an event handler; the catch at the end turns any exception
        /// from the awaited steps into a generic error alert instead of letting it escape.
        /// </summary>
        private async void FlowItemTapped(object sender, ItemTappedEventArgs e) {
            try {
                var attachmentTapped = e.Item as Attachment;
                // Taps on anything that is not an Attachment are ignored.
                if (attachmentTapped == null) return;

                // Data being present means the content is already stored locally, so no download
                // prompt is needed.
                if(attachmentTapped.Data!=null)
                {
                    await Navigation.PushAsync(new Pages.AttachmentPage(attachmentTapped.ID));
                }
                else
                {
                    if (await DisplayAlert(LocalizationResources.Locale.downloadData, attachmentTapped.FileName, LocalizationResources.Locale.yes, LocalizationResources.Locale.no)) {
                        var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                        activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_download);
                        // The indicator is hidden as soon as the download call returns, whatever
                        // its result.
                        var attachment = await DAL.GetAttachmentData(attachmentTapped);
                        activityIndicator.HideActivityIndicatorDialog();
                        if (attachment == null) {
                            await DisplayAlert(LocalizationResources.Locale.err_downloadAttachment, LocalizationResources.Locale.err_unknown, LocalizationResources.Locale.ok);
                            return;
                        }

                        // An expired login sends the user back to the root page instead of
                        // reporting a download error.
                        if (attachment.AuthenticationRequired) {
                            await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                            await Navigation.PopToRootAsync();
                            return;
                        }

                        if (attachment.Success) {
                            // Finds the tapped record by ID rather than by reference; if it is no
                            // longer in the list, index is -1 and the list is left unchanged, but
                            // the attachment page still opens.
                            var index = this.MyCollection.IndexOf(this.MyCollection.Where(X => X.ID == attachmentTapped.ID).FirstOrDefault());
                            if (index >= 0) {
                                // Setting null and then the downloaded item raises two separate
                                // Replace notifications for this slot.
                                this.MyCollection[index] = null;
                                this.MyCollection[index] = attachment.Item;
                            }
                            activityIndicator.HideActivityIndicatorDialog();

                            // The attachment page receives only the ID, on this path and on the
                            // already-downloaded one.
                            await Navigation.PushAsync(new Pages.AttachmentPage(attachmentTapped.ID));
                        }
                        else {
                            await DisplayAlert(LocalizationResources.Locale.err_downloadAttachment, attachment.ErrorMessage, LocalizationResources.Locale.ok);
                        }
                    }
                }
            }
            catch {
                await DisplayAlert(LocalizationResources.Locale.err_err, LocalizationResources.Locale.err_unknown, LocalizationResources.Locale.ok);
            }
        }

    }
}
#pragma warning restore RCS1170 // Use read-only auto-implemented property.
