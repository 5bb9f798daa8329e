/*
 * Shows a tappable list of file-type attachments for a work order, inspection detail, PM detail or
 * equipment item, and fetches an attachment's data on demand before opening it. Each constructor
 * reads attachments through the lazily created AttachmentDAL, keeps only those whose filename maps
 * to AttachmentTypeEnum.File where it filters, and binds the result to a ListView through
 * MyCollection. ItemTapped then works on that same collection: it opens AttachmentPage at once
 * when data is present, or asks, downloads, swaps the downloaded item into the list and then opens
 * it.
 */
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Views;
using ListView = Xamarin.Forms.ListView;

namespace FacilityManager.Pages
{
    public class AttachmentListPage : talrarelBaseContentPage
    {
        ListView lv;

        /// <summary>
        /// Created on first use of the DAL property, so every constructor and ItemTapped share one
        /// instance per page.
        /// </summary>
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

        /// <summary>
        /// Filled once by a constructor and later edited in place by ItemTapped; being observable,
        /// a replaced entry is pushed to the ListView without rebinding.
        /// </summary>
        ObservableCollection<Attachment> MyCollection;
        /// <summary>
        /// Lists only the work order's own attachments, with no template attachments added.
        /// </summary>
        public AttachmentListPage(long workOrderID) : base(0L, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;
            IEnumerable<Attachment> allAttachments = DAL.GetAttachments(PointerTypeEnum.WorkOrder, workOrderID).ToList();

            // The type comes from the filename alone, so an attachment whose name does not map to
            // File is left out whatever its content.
            List<Attachment> atts = allAttachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();
            MyCollection = new ObservableCollection<Attachment>(atts);

            lv = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.Start,
                ItemsSource = MyCollection,
                ItemTemplate = new DataTemplate(typeof(AttachmentListItemViewCell))
            };

            lv.ItemTapped += ItemTapped;

            Content = lv;
        }

        /// <summary>
        /// Template attachments come first, followed by the detail's own file-type attachments.
        /// </summary>
        public AttachmentListPage(InspectionDetail detail) : base(0L, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;
            IEnumerable<Attachment> allAttachments = DAL.GetAttachments(PointerTypeEnum.CommInspectionDetail, detail.ID);

            List<Attachment> atts = allAttachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();


            // Unlike the detail's own list, these template attachments are not filtered by file
            // type.
            List<Attachment> tmplAtts = DAL.GetAttachments(PointerTypeEnum.CommInspectionTemplateDetail, detail.CommInspectionTemplateDetailId).ToList();

            tmplAtts.AddRange(atts);

            MyCollection = new ObservableCollection<Attachment>(tmplAtts);

            lv = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.Start,
                ItemsSource = MyCollection,
                ItemTemplate = new DataTemplate(typeof(AttachmentListItemViewCell))
            };

            lv.ItemTapped += ItemTapped;

            Content = lv;
        }

        public AttachmentListPage(PMDetail detail) : base(0L, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;
            IEnumerable<Attachment> allAttachments = DAL.GetAttachments(PointerTypeEnum.PMDetail, detail.ID);

            List<Attachment> atts = allAttachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();


            // As in the inspection constructor, template attachments are taken without the
            // file-type filter and placed ahead of the detail's own.
            List<Attachment> tmplAtts = DAL.GetAttachments(PointerTypeEnum.PMTemplateDetail, detail.PMTemplateDetailId).ToList();

            tmplAtts.AddRange(atts);

            MyCollection = new ObservableCollection<Attachment>(tmplAtts);

            lv = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.Start,
                ItemsSource = MyCollection,
                ItemTemplate = new DataTemplate(typeof(AttachmentListItemViewCell))
            };

            lv.ItemTapped += ItemTapped;

            Content = lv;
        }

        public AttachmentListPage(Equipment eq) : base(0L, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;
            IEnumerable<Attachment> allAttachments = DAL.GetAttachments(PointerTypeEnum.Equipment, eq.ID);

            List<Attachment> atts = allAttachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();


            // Template attachments are looked up with the Equipment pointer type and the
            // template's ID, then filtered like the item's own.
            IEnumerable<Attachment> allTemplateAttachments = DAL.GetAttachments(PointerTypeEnum.Equipment, eq.EquipmentTemplateId);

            List<Attachment> tmplAtts = allTemplateAttachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();
            tmplAtts.AddRange(atts);

            MyCollection = new ObservableCollection<Attachment>(tmplAtts);

            lv = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.Start,
                ItemsSource = MyCollection,
                ItemTemplate = new DataTemplate(typeof(AttachmentListItemViewCell))
            };

            lv.ItemTapped += ItemTapped;

            Content = lv;
        }

        async void ItemTapped(object sender, ItemTappedEventArgs e)
        {

            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

            try
            {
                Attachment attachmentTapped = e.Item as Attachment;
                // Clears the row highlight as soon as the tap is handled.
                lv.SelectedItem = null;

                //early return if null
                if (attachmentTapped == null)
                    return;


                if (attachmentTapped?.Data != null)
                {
                    //if data is already there, we already downloaded this one, so just go to the next page.
                    await Navigation.PushAsync(new AttachmentPage(attachmentTapped.ID));
                    return;
                }

                // Nothing is downloaded unless the user confirms; answering no ends the handler.
                bool answer = await DisplayAlert(Locale.downloadData, attachmentTapped.FileName, Locale.yes, Locale.no);
                if (!answer)
                    return;

                activityIndicator.ShowActivityIndicatorDialog(Locale.load_download);

                DALResponse<Attachment> dl = await DAL.GetAttachmentData(attachmentTapped);

                // The busy dialog is hidden before any alert below is shown.
                activityIndicator.HideActivityIndicatorDialog();
                //Dalresponse null check 
                if (dl == null)
                {
                    await DisplayAlert(Locale.err_downloadAttachment, Locale.err_unknown, Locale.ok);

                    return;
                }

                if (dl.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    // On an expired token the page stack is popped to its root after the user
                    // acknowledges.
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (dl.Success)
                {
                    //updated the collection with the loaded attachment.
                    int indexToUpdate = MyCollection.IndexOf(MyCollection.Where(X => X.ID == attachmentTapped.ID).FirstOrDefault());
                    if (indexToUpdate >= 0)
                    {
                        // Setting null and then the new item raises two Replace notifications for
                        // the same row.
                        MyCollection[indexToUpdate] = null;
                        MyCollection[indexToUpdate] = dl.Item;
                    }

                    activityIndicator.HideActivityIndicatorDialog();

                    // AttachmentPage gets only the ID and reads the attachment again through its
                    // own DAL.
                    await Navigation.PushAsync(new AttachmentPage(attachmentTapped.ID));
                    return;
                }

                //show error message
                await DisplayAlert(Locale.err_downloadAttachment, dl.ErrorMessage, Locale.ok);

            }
            catch (Exception)
            {
                // Any exception in the flow, including from navigation, ends in this generic
                // alert.
                await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
            }
            finally
            {
                // Runs on every path, early returns included, so the row and busy dialog are
                // always reset.
                lv.SelectedItem = null;
                activityIndicator?.HideActivityIndicatorDialog();
            }
        }
    }
}
