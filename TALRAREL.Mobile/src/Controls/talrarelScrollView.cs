/*
 * Subclasses the Xamarin.Forms ScrollView but adds no behaviour of its own.
 */
namespace TALRAREL.Mobile.Controls
{
	public class talrarelScrollView : Xamarin.Forms.ScrollView
	{
		#region Constructor
		public talrarelScrollView()
		{
		}
		#endregion
	}
}
