/*
 * Wraps a platform audio recorder, obtained from the dependency service, in a single tile that
 * cycles through record, stop, play and stop states. The integer iMode holds that state. Tile
 * clicks advance it in IconTileAudio_TileClicked, and the recorder's PropertyChanged notifications
 * also move it as recording or playback progresses, rewriting the tile's "elapsed/total" text.
 * Setting AudioFile picks the starting state: an empty or whitespace name resets to recording, and
 * a non-empty one goes straight to playback. On every change notification, the read-only
 * CurrentPosition, Duration, IsRecording and IsPlaying properties are copied from the recorder.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// talrarel AUDIO RECORDER: Allows for recording, playing and showing stats on
    /// audio recording.
    /// </summary>
    public class talrarelAudioRecorder : talrarelStackLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// Following for audio recording
        /// </summary>
        private IAudioRecorder audioRecorder;
        public event EventHandler OnRecordingComplete;
        public event EventHandler OnPlayingComplete;
        public talrarelIconTile IconTileAudio;
        /// <summary>
        /// Tile states: 0 means no file (reset to record), 1 ready to record, 2 recording, 3 ready
        /// to play, 4 playing. Starting at 1 means the first tap begins recording.
        /// </summary>
        private int iMode = 1;
        /// <summary>
        /// Set while playback notifications arrive, so the end-of-audio branch in
        /// AudioRecorder_PropertyChanged calls StopPlaying only after real playback.
        /// </summary>
        private bool bHasPlayed = false;

        public string AudioFile
        {
            get
            {
                // Without a recorder the file name reads as an empty string, and the setter below
                // does nothing.
                if (audioRecorder == null)
                    return "";
                else
                    return audioRecorder.AudioFile;
            }

            set
            {
                if (audioRecorder != null)
                {
                    //Setting audio file is likely get/set the
                    //file currently being recorded
                    audioRecorder.AudioFile = value;

                    //CASE 1: no audio file, record has not occurred. Allow a record
                    //CASE 2: audio file, allow for playback
                    if (string.IsNullOrWhiteSpace(audioRecorder.AudioFile))
                    {
                        // Mode 0 plus the call below runs case 0, which moves to mode 1 and resets
                        // the tile to the record icon and "00:00".
                        iMode = 0;

                        IconTileAudio_TileClicked(this, null);
                    }
                    else
                    {
                        iMode = 3;
                        IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
                        // Duration is treated as seconds here, so a 75-second file shows
                        // "00:00/01:15".
                        IconTileAudio.Text =
                        ((new DateTime()).ToString("mm:ss")) +
                        '/' +
                        ((new DateTime()).AddSeconds(audioRecorder.Duration)).ToString("mm:ss");
                    }
                }
            }
        }

        /// <summary>
        /// CurrentPosition
        /// </summary>
        public double CurrentPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Duration
        /// </summary>
        public double Duration
        {
            get;
            private set;
        }

        /// <summary>
        /// MaxDuration
        /// </summary>
        public double MaxDuration
        {
            get
            {
                // Returns 0 without a recorder, and the setter is ignored in that case. The value
                // is in milliseconds, since it is applied with AddMilliseconds.
                if (audioRecorder == null)
                    return 0;
                else
                    return audioRecorder.MaxDuration;
            }
            set
            {
                if (audioRecorder != null)
                {
                    audioRecorder.MaxDuration = value;
                }
            }
        }

        /// <summary>
        /// IsRecording
        /// </summary>
        public bool IsRecording
        {
            get;
            private set;
        }

        /// <summary>
        /// IsPlaying
        /// </summary>
        public bool IsPlaying
        {
            get;
            private set;
        }

        /// <summary>
        /// Tag
        /// </summary>
        public string Tag
        {
            get;
            set;
        }

        public talrarelAudioRecorder()
        {
            //Setup
            audioRecorder = DependencyService.Get<IAudioRecorder>();
            // Subscribed before MaxDuration is set, so the recorder's notifications drive the tile
            // state from the start.
            audioRecorder.PropertyChanged +=AudioRecorder_PropertyChanged;
            // 120000 ms is shown on the tile as "02:00".
            MaxDuration = 120000;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;

            //Create a tile that will show recording progress
            IconTileAudio = new talrarelIconTile
            {
                TileIcon = IconSet.md_Fiber_Manual_Record,
                TextPosition = talrarelIconTile.TextPositions.OutsideBelowIcon,
                Text = "00:00",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Top padding equals the text size.
            IconTileAudio.Padding = new Thickness(0, IconTileAudio.TextSize, 0, 0);
            IconTileAudio.TileClicked += IconTileAudio_TileClicked;

            //Setup view
            Children.Add(IconTileAudio);
        }

        /// <summary>
        /// Property of interface has changed
        /// </summary>
        void AudioRecorder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Update duration
            if (audioRecorder.IsRecording && !audioRecorder.IsPlaying)
            {
                bHasPlayed = false;

                // Recording notifications force mode 2 and show elapsed seconds against the
                // millisecond maximum, e.g. position 5 shows "00:05/02:00".
                iMode = 2;
                IconTileAudio.Text =
                ((new DateTime()).AddSeconds(audioRecorder.CurrentPosition)).ToString("mm:ss") +
                '/' +
                ((new DateTime()).AddMilliseconds(MaxDuration)).ToString("mm:ss");
            }
            else if (!audioRecorder.IsRecording && audioRecorder.IsPlaying)
            {
                bHasPlayed = true;

                // Playback notifications force mode 4 and show elapsed time against the recorded
                // duration.
                iMode = 4;
                IconTileAudio.Text =
                ((new DateTime()).AddSeconds(audioRecorder.CurrentPosition)).ToString("mm:ss") +
                '/' +
                ((new DateTime()).AddSeconds(audioRecorder.Duration)).ToString("mm:ss");
            }

            // Detects that the position has reached the end. The Duration > 0 guard stops an empty
            // recorder from matching at 0 >= 0. The tile returns to the play state whether the
            // recording or the playback ended.
            if (audioRecorder.CurrentPosition >= audioRecorder.Duration &&
                audioRecorder.Duration > 0)
            {
                iMode = 3;
                IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
                IconTileAudio.Text =
                ((new DateTime()).ToString("mm:ss"))+
                '/' +
                ((new DateTime()).AddSeconds(audioRecorder.Duration)).ToString("mm:ss");

                //Play finished
                if (bHasPlayed)
                    StopPlaying();
                    
                //Prevents double firing
                bHasPlayed = false;
            }

            // These mirror the recorder only when the values differ. Callers read them instead of
            // the recorder itself.
            if (CurrentPosition != audioRecorder.CurrentPosition)
                CurrentPosition = audioRecorder.CurrentPosition;
            
            if (Duration != audioRecorder.Duration)
                Duration = audioRecorder.Duration;
            
            if (IsRecording != audioRecorder.IsRecording)
                IsRecording = audioRecorder.IsRecording;
            
            if (IsPlaying != audioRecorder.IsPlaying)
                IsPlaying = audioRecorder.IsPlaying;
            
        }

        /// <summary>
        /// Clicked
        /// </summary>
        private void IconTileAudio_TileClicked(object sender, EventArgs e)
        {
            // Each case sets the next mode and the tile icon/text first, then calls the recorder.
            switch (iMode)
            {
                //CASE 0: No audio file is set, enable recording on the tile
                case 0:
                    iMode = 1;
                    IconTileAudio.TileIcon = IconSet.md_Fiber_Manual_Record;
                    IconTileAudio.Text = "00:00";
                    break;

                //CASE 1: Not recording, enable recording
                case 1:
                    iMode = 2;
                    IconTileAudio.TileIcon = IconSet.md_Stop;
                    IconTileAudio.Text =
                    ((new DateTime()).ToString("mm:ss")) +
                    '/' +
                    ((new DateTime()).AddMilliseconds(MaxDuration)).ToString("mm:ss");
                    // Only a real tap, with non-null EventArgs, starts recording. A call with null
                    // EventArgs updates only the tile.
                    if (e != null)
                        StartRecording();
                    break;

                //CASE 2: Recording, stop on click or hit max duration
                case 2:
                    iMode = 3;
                    IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
                    IconTileAudio.Text =
                    ((new DateTime()).ToString("mm:ss")) +
                    '/' +
                    ((new DateTime()).AddSeconds(audioRecorder.Duration)).ToString("mm:ss");
                    // Stopping also raises OnRecordingComplete, so reaching a stop through this
                    // click path notifies callers.
                    StopRecording();
                    break;

                //CASE 3: Not playing, play on click
                case 3:
                    iMode = 4;
                    IconTileAudio.TileIcon = IconSet.md_Stop;
                    IconTileAudio.Text =
                    ((new DateTime()).ToString("mm:ss")) +
                    '/' +
                    ((new DateTime()).AddSeconds(audioRecorder.Duration)).ToString("mm:ss");
                    // As in case 1, a call with null EventArgs changes the tile without starting
                    // playback.
                    if (e != null)
                        StartPlaying();
                    break;

                //CASE 4: Playing, stop on click or finished
                case 4:
                    iMode = 3;
                    IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
                    IconTileAudio.Text =
                    ((new DateTime()).ToString("mm:ss")) +
                    '/' +
                    ((new DateTime()).AddSeconds(audioRecorder.Duration)).ToString("mm:ss");
                    // Raises OnPlayingComplete via StopPlaying. The end-of-audio path in
                    // AudioRecorder_PropertyChanged can raise it too, and it is guarded by
                    // bHasPlayed.
                    StopPlaying();
                    break;
            }
        }

        /// <summary>
        /// Start recording
        /// </summary>
        public void StartRecording()
        {
            audioRecorder.StartRecording();
        }

        /// <summary>
        /// Stop recording
        /// </summary>
        public void StopRecording()
        {
            // Forwards the stop to the recorder, then raises OnRecordingComplete with null event
            // args.
            audioRecorder.StopRecording();
            //Raise finished event for caller
            if (OnRecordingComplete != null)
                OnRecordingComplete(this, null);
        }

        /// <summary>
        /// Start playing
        /// </summary>
        public void StartPlaying()
        {
            audioRecorder.StartPlaying();
        }

        /// <summary>
        /// Stop playing
        /// </summary>
        public void StopPlaying()
        {
            // Forwards the stop to the recorder, then raises OnPlayingComplete with null event
            // args.
            audioRecorder.StopPlaying();
            //Raise finished event for caller
            if (OnPlayingComplete != null)
                OnPlayingComplete(this, null);
        }

        /// <summary>
        /// Helper to return duration for a given audio file
        /// </summary>
        public static double GetDuration(string audioFile)
        {
            var audioRecorder =
            DependencyService.Get<IAudioRecorder>();

            // Uses its own dependency-service lookup, independent of any instance, and returns 0
            // when no implementation is registered.
            return audioRecorder == null ? 0 : audioRecorder.GetDuration(audioFile);
        }
    }
}
