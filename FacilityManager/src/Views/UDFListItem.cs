/*
 * Lays out one label and value pair as a three-row grid: a separator line on top, then the label,
 * then the value. Each is bound one-way to the ShowSeparator, Label and Value properties of the
 * binding context, which UDFVM supplies.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;

namespace FacilityManager.Views
{
  public class UDFListItem : Grid
  {
    talrarelLabel UDFLabel;
    talrarelLabel UDFValue;
    BoxView Separator;

    public UDFListItem()
    {
      // The auto-sized first row takes only the separator's one-unit height request, while the two
      // star rows split the remaining height equally between label and value.
      RowDefinitions = new RowDefinitionCollection
      {
        new RowDefinition {Height = GridLength.Auto},
        new RowDefinition {Height = GridLength.Star},
        new RowDefinition {Height = GridLength.Star }
      };
      RowSpacing = 2;

      UDFLabel = new talrarelLabel { TextColor = Color.Black, Padding = 5 };
      UDFValue = new talrarelLabel { TextColor = Color.Black, Padding = 5 };
      Separator = new BoxView { HeightRequest = 1, BackgroundColor = Color.Black };

      //add xaml bindings to elements
      Separator.SetBinding(IsVisibleProperty, new Binding("ShowSeparator", BindingMode.OneWay));
      UDFLabel.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneWay));
      UDFValue.SetBinding(Label.TextProperty, new Binding("Value", BindingMode.OneWay));

      Children.Add(Separator, 0, 0);
      Children.Add(UDFLabel, 0, 1);
      Children.Add(UDFValue, 0, 2);
    }
  }
}
