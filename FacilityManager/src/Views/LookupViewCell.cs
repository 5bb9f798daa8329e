/*
 * Renders one selectable lookup entry as a padded horizontal row with a single label. The text
 * comes from LookupLabel, and BoolToColorValueConverter switches the color between the theme's
 * Info color and black according to IsSelected.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Views
{
    public class LookupViewCell : ViewCell
    {
        talrarelLabel DisplayLabel;
        talrarelStackLayout Content;

        public LookupViewCell()
        {
            DisplayLabel = new talrarelLabel {FontSize = 16 };
            DisplayLabel.SetBinding(Label.TextProperty, "LookupLabel");

            Content = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Padding = 10};
            Content.Children.Add(DisplayLabel);

            DisplayLabel.SetBinding(Label.TextColorProperty, new Binding("IsSelected", 
                converter: new FacilityManager.Utils.BoolToColorValueConverter(Color.FromHex(talrarelStyle.Variables.Colors.Info), Color.Black)));
            View = Content;

        }
    }
}
