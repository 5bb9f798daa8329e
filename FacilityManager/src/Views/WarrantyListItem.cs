/*
 * Builds a two-column grid that shows one warranty: its validity range and vendor side by side on
 * the top row, and its comment across both columns below. Each value is a caption-style label
 * bound one-way to the binding context by property name, then wrapped by GetLabelledItemStack
 * under a localized heading in black.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;

namespace FacilityManager.Views
{
  public class WarrantyListItem : Grid
  {
    talrarelLabel VendorLabel;
    talrarelLabel FromDateLabel;
    talrarelLabel ToDateLabel;
    talrarelLabel CommentLabel;

    public WarrantyListItem()
    {
      ColumnDefinitions = new ColumnDefinitionCollection
      {
        new ColumnDefinition {Width = GridLength.Star},
        new ColumnDefinition {Width = GridLength.Star}
      };

      RowDefinitions = new RowDefinitionCollection
      {
        new RowDefinition {Height = GridLength.Star},
        new RowDefinition {Height = GridLength.Star}
      };

      ColumnSpacing = 16;
      Padding = 10;

      VendorLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      FromDateLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      ToDateLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      // The from and to dates sit side by side with a literal dash label between them, so the
      // range reads as one value.
      talrarelStackLayout dateValueLayout = new talrarelStackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Spacing = 2,
        Margin = 0,
        Padding = 0
      };
      dateValueLayout.Children.Add(FromDateLabel);
      dateValueLayout.Children.Add(Utils.CommonViewGenerators.GetCaptionStyleLabel(null, "-"));
      dateValueLayout.Children.Add(ToDateLabel);

      CommentLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();

      //add xaml bindings to elements
      VendorLabel.SetBinding(Label.TextProperty, new Binding("VendorName", BindingMode.OneWay));
      // The {0:d} string format renders the date with the short date pattern of the current
      // culture, without a time part.
      FromDateLabel.SetBinding(Label.TextProperty, new Binding("FromDate", BindingMode.OneWay, null, null, "{0:d}"));
      ToDateLabel.SetBinding(Label.TextProperty, new Binding("ToDate", BindingMode.OneWay, null, null, "{0:d}"));
      CommentLabel.SetBinding(Label.TextProperty, new Binding("Comment", BindingMode.OneWay));

      talrarelStackLayout vendorLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.vendor, VendorLabel, Color.Black);
      talrarelStackLayout datesLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.valid, dateValueLayout, Color.Black);
      talrarelStackLayout commentLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.comment, CommentLabel, Color.Black);

      Children.Add(datesLayout, 0, 0);
      Children.Add(vendorLayout, 1, 0);
      // Left 0, right 2, top 1, bottom 2: the comment fills row 1 across both columns.
      Children.Add(commentLayout, 0, 2, 1, 2);
    }
  }
}
