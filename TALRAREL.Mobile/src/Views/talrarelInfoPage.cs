using Xamarin.Forms;
namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Extension of <see cref="Xamarin.Forms.ContentPage" />
    /// </summary>
    public class talrarelInfoPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelInfoPage"/> class.
        /// </summary>
        public talrarelInfoPage() : base()
        {

        }
    }
}
