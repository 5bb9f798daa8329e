using System;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Carries an input's value before and after a change, as text. oValue and nValue are the
    /// same values under their short names.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public string OldValue { get; set; }

        public string NewValue { get; set; }

        public string oValue { get => OldValue; set => OldValue = value; }

        public string nValue { get => NewValue; set => NewValue = value; }
    }
}
