/*
 * Speech recognition contract: check permission, then Start and Stop listening. Recognized text
 * arrives through TextChanged, and state is exposed for binding.
 */
using System;
using System.ComponentModel;

namespace TALRAREL.Mobile.Interfaces
{
    public interface ISpeechToText : INotifyPropertyChanged
    {
        event EventHandler<EventArgsVoiceRecognition> TextChanged;

        bool IsMicrophoneAvailable { get; }
        bool IsListening { get; }

        void CheckPermission();
        void Start();
        void Stop();
    }
}
