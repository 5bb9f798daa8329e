#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("TALRAREL.Mobile.Droid.Resource", IsApplication=false)]

namespace TALRAREL.Mobile.Droid
{
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public static int icon = 2130837504;
			
			// aapt resource value: 0x7f020001
			public static int notificationicon = 2130837505;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
