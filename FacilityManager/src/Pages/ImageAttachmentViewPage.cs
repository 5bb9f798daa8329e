/*
 * Shows one stored attachment as a full-page image: the constructor loads the record through a
 * lazily created data-access object and decodes its base64 Data into the image. If Data is null or
 * empty, a bundled image file is shown instead.
 */
using System;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.DAL;
using Xamarin.Forms;

namespace FacilityManager.Pages {
  public class ImageAttachmentViewPage : ContentPage {
    AttachmentDAL dal;
    AttachmentDAL DAL {
      get {
        if (dal == null) {
          dal = new AttachmentDAL();
        }
        return dal;
      }
    }

    public ImageAttachmentViewPage(long attachmentID) {
      Attachment attachment = DAL.GetAttachment(attachmentID);
      Image image = new Image { Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
      if (!String.IsNullOrEmpty(attachment.Data)) {
        // The stream factory decodes the base64 text again each time it is invoked and returns a
        // fresh stream.
        image.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(attachment.Data)));
      }
      else {
        image.Source = "icon_image_active.png";
      }
      Content = image;
    }

  }
}
