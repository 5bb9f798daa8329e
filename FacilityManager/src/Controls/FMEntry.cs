using System;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.Controls
{
    /// <summary>
    /// Entry that rejects edits longer than MaxLength and, for Number input, text that
    /// does not parse as a decimal.
    /// </summary>
    public class FMEntry : talrarelEntry
	{
		public FMEntry() : base ()
		{
            this.ValueChanged += talrarelEntryMaxLength_TextWatcher;
		}

        void talrarelEntryMaxLength_TextWatcher(object sender, ValueChangedEventArgs e)
        {
            if(e != null)
            {
				// An over-long edit is undone by restoring the previous text, which raises
				// ValueChanged again with the restored value.
				if (this.MaxLength > 0 && e.NewValue != null && e.NewValue.Length > this.MaxLength)
					this.Text = e.OldValue;

				// Single characters are not parse-checked, so a lone "-" or "." can be typed as
				// the start of a number.
				if (!string.IsNullOrEmpty(this.Text))
                   if(this.Text.Length > 1)
					{
						//decimal type check
						if(this.InputType == talrarelInputType.Number)
                        {
							// "-." is let through as a partial number that decimal.TryParse would
							// reject.
							if ("-.".Equals(this.Text))
							{
								return;
							}
							decimal parsedValue;
							if (!decimal.TryParse(this.Text, out parsedValue))
								this.Text = e.OldValue;
						}
					}
            }
        }
    }
}
