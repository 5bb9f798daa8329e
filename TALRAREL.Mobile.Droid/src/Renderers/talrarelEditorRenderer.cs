using Android.Graphics;
using Android.Text;
using Android.Text.Style;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using TALRAREL.Mobile.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBaseEditor), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelEditorRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Editor renderer that, for a rich-text editor, offers bold, italic and underline on the
    /// selection menu (Callback) and applies the chosen style to the selected text.
    /// </summary>
    public class talrarelEditorRenderer : EditorRenderer
    {
        public talrarelEditorRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement is talrarelBaseEditor editor && editor.IsRichTextEditor)
            {
                Control.CustomSelectionActionModeCallback = new Callback(this);
            }
        }

        /// <summary>
        /// Spans the selected text with the style asked for; with nothing selected it does nothing.
        /// </summary>
        internal void OnStyleChangeRequested(object sender, talrarelBaseEditor.StyleArgs e)
        {
            if (Control == null)
                return;

            int start = Control.SelectionStart;
            int end = Control.SelectionEnd;
            if (start >= end)
                return;

            Java.Lang.Object span = null;
            switch (e.Style)
            {
                case "bold":
                    span = new StyleSpan(TypefaceStyle.Bold);
                    break;
                case "italic":
                    span = new StyleSpan(TypefaceStyle.Italic);
                    break;
                case "underline":
                    span = new UnderlineSpan();
                    break;
            }
            if (span == null)
                return;

            var text = new SpannableString(Control.TextFormatted);
            text.SetSpan(span, start, end, SpanTypes.ExclusiveExclusive);
            Control.TextFormatted = text;
            Control.SetSelection(start, end);
        }
    }
}
