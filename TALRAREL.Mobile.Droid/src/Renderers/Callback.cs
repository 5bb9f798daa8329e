using Xamarin.Forms.Platform.Android;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Controls;
using Android.Views;
using Android.Text.Method;
using Android.Graphics;
using System;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Android.Views.InputMethods;

namespace TALRAREL.Mobile.Droid.Renderers
{
    internal class Callback : Java.Lang.Object, ActionMode.ICallback
    {
        /// <summary>
        /// The renderer that created this callback and that receives every style request.
        /// </summary>
        talrarelEditorRenderer thisEditor = null;

        public Callback(talrarelEditorRenderer editor)
        {
            thisEditor = editor;
        }
       
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // The titles compared here must match the strings added in OnCreateActionMode; a tap
            // on any other item matches none of the three checks.
            if (item.TitleFormatted.ToString().Equals("B"))
            {
                thisEditor.OnStyleChangeRequested(this, new talrarelBaseEditor.StyleArgs("bold"));
            }
            if (item.TitleFormatted.ToString().Equals("U"))
            {
                thisEditor.OnStyleChangeRequested(this, new talrarelBaseEditor.StyleArgs("underline"));
            }
            if (item.TitleFormatted.ToString().Equals("I"))
            {
                thisEditor.OnStyleChangeRequested(this, new talrarelBaseEditor.StyleArgs("italic"));
            }

            return true;
        }

        /// <summary>
        /// Returning true lets the selection menu open with the added items.
        /// </summary>
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            // Bold, Italic, Underline
            menu.Add("B");
            menu.Add("I");
            menu.Add("U");

            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }
    }
}
