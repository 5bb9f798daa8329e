/*
 * Event data for a recognized text result; IsFinal tells a finished result from one still in
 * progress.
 */
using System;

namespace TALRAREL.Mobile.Interfaces
{
    public class EventArgsVoiceRecognition : EventArgs
    {        
        public EventArgsVoiceRecognition(string text, bool isFinal)
        {
            this.Text = text;
            this.IsFinal = isFinal;
        }
        public string Text { get; set; }
        public bool IsFinal { get; set; }
    }
}
