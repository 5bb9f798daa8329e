// Stand-in for the Xamarin.Forms Android platform: the EditText an Entry is shown in.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsEditTextBase : EditText
    {
        public FormsEditTextBase(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : FormsEditTextBase
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }
}
