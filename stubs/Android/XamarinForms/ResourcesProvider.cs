// Stand-in for the Xamarin.Forms Android platform: the system resources every Application reads at
// construction, the Device.Styles text styles with Android's text appearance sizes.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        private ResourceDictionary dictionary;

        public IResourceDictionary GetSystemResources()
        {
            if (dictionary == null)
            {
                dictionary = new ResourceDictionary();
                // These sizes are fixed numbers in this stub, where the platform reads them from
                // Android's text appearance resources.
                dictionary[Device.Styles.TitleStyleKey] = LabelStyle(22);
                dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(18);
                dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
                dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
                dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(18);
                dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            }
            return dictionary;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
