/*
 * Keeps an Entry's text to digits only by rewriting it each time it changes. The attach and detach
 * overrides pair the TextChanged handler, so a detached Entry is no longer edited.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace FacilityManager.Utils
{
    public class IntegerValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Null, empty or whitespace-only text is left as it is.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = args.NewTextValue.ToCharArray().All(x => Char.IsDigit(x)); //Make sure all characters are numbers

                // Setting Text raises TextChanged again. The cleaned text passes the check, so the
                // second call stops there. For example, "12a-3" becomes "123".
                if (!isValid)
                    ((Entry)sender).Text = new string(args.NewTextValue.Where(c => Char.IsDigit(c)).ToArray());
            }
        }
    }
}
