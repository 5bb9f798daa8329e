/*
 * Platform contract for recording and playing back one audio file, set through AudioFile. It
 * exposes position, duration and state, and GetDuration measures any file. It extends
 * INotifyPropertyChanged so that views can bind to it.
 */
using System.ComponentModel;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IAudioRecorder : INotifyPropertyChanged
    {
        event PropertyChangedEventHandler PropertyChanged;
        string AudioFile { get; set; }
        double CurrentPosition { get;  }
        double Duration { get; }
        double MaxDuration { get; set; }
        bool IsRecording { get; }
        bool IsPlaying { get; }
        string Tag { get; set; }
        void StartRecording();
        void StopRecording();
        void StartPlaying();
        void StopPlaying();
        double GetDuration(string audioFile);
    }
}
