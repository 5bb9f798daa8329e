/*
 * Android microphone recorder and player, registered as a Xamarin.Forms dependency service, that
 * records into one audio file path and plays that same file back while raising property-change
 * events for position, duration and state. StartRecording and StartPlaying first stop any active
 * recording or playback, then poll once a second until their flag goes false; the Stop methods
 * clear those flags, which ends the loops. Microphone access is checked at construction and
 * checked again whenever the activity reports a permission result. After any stop, Duration is
 * re-read from the file in whole seconds.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using Android.Media;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Java.IO;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.talrarelAudioRecorder))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class talrarelAudioRecorder : IAudioRecorder, INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate lets the setters raise the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        string sFileExtension = ".wav";
        /// <summary>
        /// Empty until the first recording creates a temp file or a caller sets AudioFile; later
        /// recordings and playback reuse this path.
        /// </summary>
        string sAudioFile = "";
        MediaPlayer mediaPlayer;
        MediaRecorder mediaRecorder;
        talrarelMainActivity activityAudio;
        /// <summary>
        /// StartRecording returns at once while this is false.
        /// </summary>
        bool IsMicrophoneAvailable = false;

        public string AudioFile
        {
            get { return sAudioFile; }
            set { sAudioFile = value; }
        }

        double currentPosition;
        public double CurrentPosition
        {
            get
            {
                return currentPosition;
            }
            private set
            {
                // Returning early on equal values means PropertyChanged fires only on real
                // changes; the other setters below follow the same pattern.
                if (currentPosition == value)
                    return;
                currentPosition = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(CurrentPosition)));
            }
        }

        double duration;
        public double Duration
        {
            get
            {
                return duration;
            }
            private set
            {
                if (duration == value)
                    return;
                duration = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Duration)));
            }
        }

        /// <summary>
        /// Converted to int with rounding and passed to MediaRecorder.SetMaxDuration, which takes
        /// milliseconds.
        /// </summary>
        public double MaxDuration { get; set; }

        bool isRecording;
        public bool IsRecording
        {
            get { return isRecording; }
            private set
            {
                if (isRecording == value)
                    return;
                isRecording = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsRecording)));
            }
        }

        bool isPlaying;

        public bool IsPlaying
        {
            get { return isPlaying; }
            private set
            {
                if (isPlaying == value)
                    return;
                isPlaying = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsPlaying)));
            }
        }

        public string Tag { get; set; }

        public talrarelAudioRecorder()
        {
            // The cast throws unless the current activity is a talrarelMainActivity; the handler
            // is attached before CheckPermission so a later permission result updates the flag.
            activityAudio = (talrarelMainActivity)talrarelCurrentActivity.Current.Activity;
            activityAudio.PermissionResult += ActivityAudio_PermissionResult;
            CheckPermission();
        }

        /// <summary>
        /// async void: the caller gets control back at the first await while recording goes on, and
        /// errors are only logged.
        /// </summary>
        public async void StartRecording()
        {
            int iCurrentPosition = 0;
            try
            {
                if (IsMicrophoneAvailable == false)
                    return;

                // Releases any previous recorder or player before a new recorder is created.
                StopRecording();
                StopPlaying();

                if (string.IsNullOrWhiteSpace(sAudioFile))
                    sAudioFile = CreateAudioFile();

                mediaRecorder = new MediaRecorder();
                mediaRecorder.SetAudioSource(AudioSource.Mic);
                mediaRecorder.SetOutputFormat(OutputFormat.Mpeg4);
                mediaRecorder.SetAudioEncoder(AudioEncoder.Aac);
                mediaRecorder.SetOutputFile(sAudioFile);
                mediaRecorder.SetMaxDuration(Convert.ToInt32(MaxDuration));
                mediaRecorder.Prepare();
                mediaRecorder.Start();

                IsRecording = true;
                // Seconds are counted here rather than read from the recorder; the loop ends when
                // StopRecording or StopPlaying sets IsRecording to false.
                while (IsRecording)
                {
                    iCurrentPosition += 1;
                    await Task.Delay(1000);
                    CurrentPosition = iCurrentPosition;
                }

                // Once the loop ends, the real length is read back from the file and the position
                // is moved to the end.
                IsRecording = false;
                Duration = GetDuration(sAudioFile);
                CurrentPosition = Duration;
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog("talrarelAudioRecorder.Droid: StartRecording, " + ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public void StopRecording()
        {
            try
            {
                if (mediaRecorder != null)
                {
                    try
                    {
                        // A Stop failure is logged on its own so that Reset and Release still run.
                        mediaRecorder.Stop();
                    }
                    catch (Java.Lang.RuntimeException ex)
                    {
                        talrarelDatabaseLogging.SaveLog("talrarelAudioRecorder.Droid: StopRecording, " + ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
                    }
                    mediaRecorder.Reset();
                    mediaRecorder.Release();
                    mediaRecorder = null;
                }

                IsRecording = false;
                IsPlaying = false;
                CurrentPosition = 0;
                // Opens the file with a separate player to measure it; an empty path gives 0.
                Duration = GetDuration(sAudioFile);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog("talrarelAudioRecorder.Droid: StopRecording, " + ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public async void StartPlaying()
        {
            try
            {
                StopRecording();
                StopPlaying();

                mediaPlayer = new Android.Media.MediaPlayer();
                mediaPlayer.SetDataSource(sAudioFile);
                mediaPlayer.Looping = false;
                mediaPlayer.Prepare();
                mediaPlayer.Start();
                IsPlaying = true;

                // Android reports milliseconds; integer division truncates to whole seconds, so
                // 2500 ms becomes 2.
                Duration = mediaPlayer.Duration / 1000; // miliseconds
                // Ends when the player stops on its own at the end of the clip, or when
                // StopPlaying has set the player to null.
                while (IsPlaying)
                {
                    await Task.Delay(1000);
                    if (mediaPlayer != null)
                        CurrentPosition = mediaPlayer.CurrentPosition / 1000; // miliseconds
                    if (mediaPlayer != null)
                    {
                        IsPlaying = mediaPlayer.IsPlaying;
                    }
                    else
                    {
                        IsPlaying = false;
                    }
                }

                IsPlaying = false;
                if (mediaPlayer != null)
                {
                    Duration = mediaPlayer.Duration / 1000; // miliseconds
                    // A clip shorter than a second truncates to 0, so it is raised to 1; for
                    // example 600 ms gives 0, then 1.
                    if (mediaPlayer.Duration > 0 && Duration == 0)
                        Duration = 1;
                }

                CurrentPosition = Duration;
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog("talrarelAudioRecorder.Droid: StartPlaying, " + ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public void StopPlaying()
        {
            try
            {
                if (mediaPlayer != null)
                {
                    // Stop is called only while playing, but Reset and Release always run before
                    // the player is dropped.
                    if (mediaPlayer.IsPlaying == true)
                        mediaPlayer.Stop();

                    mediaPlayer.Reset();
                    mediaPlayer.Release();
                    mediaPlayer = null;
                }

                IsRecording = false;
                IsPlaying = false;
                CurrentPosition = 0;
                Duration = GetDuration(sAudioFile);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog("talrarelAudioRecorder.Droid: StopPlaying, " + ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        void ActivityAudio_PermissionResult(object sender, PermissionResultEventArgs e)
        {
            // Recomputes the flag from the actual grant state, whatever the request was.
            IsMicrophoneAvailable = ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity, Manifest.Permission.RecordAudio) == Permission.Granted;
        }

        void CheckPermission()
        {
            // The flag starts true, so recording is not blocked before the first permission
            // result; if permission is missing, a request with code 2 is made and the result
            // handler sets the flag.
            IsMicrophoneAvailable = true;
            if (IsMicrophoneAvailable == true)
                if (ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity, Manifest.Permission.RecordAudio) != Permission.Granted)
                    ActivityCompat.RequestPermissions(activityAudio, new string[] { Manifest.Permission.RecordAudio }, 2);
        }

        string CreateAudioFile()
        {
            try
            {
                // The name prefix has one-second resolution; CreateTempFile adds its own unique
                // part, so two calls in the same second still get different files.
                var sFilename = string.Format("AudioFile_{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));
                File file = File.CreateTempFile(sFilename, sFileExtension);
                return file.AbsolutePath;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Uses a throwaway MediaPlayer and returns whole seconds, truncated; errors from
        /// SetDataSource or Prepare are not caught here.
        /// </summary>
        public double GetDuration(string audioFile)
        {
            if (string.IsNullOrWhiteSpace(audioFile) == false)
            {
                MediaPlayer mPlayer = new MediaPlayer();
                mPlayer.SetDataSource(audioFile);
                mPlayer.Prepare();
                double dDuration = mPlayer.Duration / 1000;
                mPlayer.Dispose();
                mPlayer = null;
                return dDuration;
            }
            else
                return 0;
        }
    }
}
