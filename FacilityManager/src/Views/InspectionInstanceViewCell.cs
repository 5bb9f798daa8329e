/*
 * Builds a list cell that shows a switch and a label side by side, both bound to the current item.
 * The switch follows the item's IsSelected value and the label shows its PropertyName.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;
using FacilityManager.Utils;

namespace FacilityManager.Views {
  public class InspectionInstanceViewCell : ViewCell {
    talrarelStackLayout InstanceContent;
    talrarelLabel InstanceLabel;
    Xamarin.Forms.Switch IsSelected;
    Theme.talrarelMobileStyleSheet fmStyle;
    Theme.talrarelMobileStyleSheet talrarelStyle {
      get {
        if (fmStyle == null) {
          fmStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
        }
        return fmStyle;
      }
    }
    public InspectionInstanceViewCell() {
      IsSelected = new Xamarin.Forms.Switch {
        VerticalOptions = LayoutOptions.Center
      };
      IsSelected.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "IsSelected");

      InstanceLabel = new talrarelLabel {
        VerticalOptions = LayoutOptions.Center
      };
      InstanceLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "PropertyName");
      InstanceContent = new talrarelStackLayout {
        Margin = new Thickness(0),
        Padding = new Thickness(8),
        Orientation = StackOrientation.Horizontal,
        Children = { IsSelected, InstanceLabel }
      };

      // The horizontal stack is the cell's whole visible content. Its 8-unit padding around the
      // switch and label sets the spacing of each row.
      View = InstanceContent;
    }
  }
}
