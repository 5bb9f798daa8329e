/*
 * Turns microphone speech into text on Android for the shared ISpeechToText interface, and acts as
 * its own SpeechRecognizer listener. The constructor hooks the main activity's PermissionResult
 * event, creates the recognizer and asks for RECORD_AUDIO if it is not granted; the handler then
 * sets IsMicrophoneAvailable from the actual grant. Start begins a recognition session. The
 * recognizer's callbacks raise TextChanged for results and errors, and PropertyChanged when
 * listening begins or ends.
 */
using System;
using System.ComponentModel;

using Android;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech;

using AndroidX.Core.Content;
using AndroidX.Core.App;

using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;

using static TALRAREL.Mobile.Utils.talrarelDatabaseLogging;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.talrarelSpeechToText))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class talrarelSpeechToText : Java.Lang.Object, ISpeechToText, INotifyPropertyChanged, IRecognitionListener
    {
        talrarelMainActivity activityVoice;
        SpeechRecognizer speechRecognizer;
        private bool isMicrophoneAvailable;
        private bool isListening;
        private bool isListening_Old;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgsVoiceRecognition> TextChanged;

        public talrarelSpeechToText()
        {
            // The current activity must be talrarelMainActivity, or this cast throws.
            activityVoice = (talrarelMainActivity)talrarelCurrentActivity.Current.Activity;
            // Subscribed before the permission request below, so that the outcome of that request
            // is seen.
            activityVoice.PermissionResult += ActivityVoice_PermissionResult;

            speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(activityVoice);
            // This object receives every recognition callback defined below.
            speechRecognizer.SetRecognitionListener(this);

            CheckPermission();
        }

        public bool IsMicrophoneAvailable 
        { 
            get
            {
                return isMicrophoneAvailable;
            }
        }
        public bool IsListening 
        { 
            get
            {
                return isListening;
            }
        }

        public void CheckPermission()
        {
            // Set true before any answer arrives, so Start will try to listen until the
            // PermissionResult handler reports the real grant state.
            isMicrophoneAvailable = true;

            if (isMicrophoneAvailable && ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity,
                    Manifest.Permission.RecordAudio) != Android.Content.PM.Permission.Granted)
            {
                // Request code 2 is distinct from the permission manager's code 25.
                ActivityCompat.RequestPermissions(activityVoice,
                    new System.String[] { Manifest.Permission.RecordAudio }, 2);
            }
        }

        /// <summary>
        /// Builds a free-form recognition intent that asks for a single result. A silence of 4000
        /// ms ends the input, and recording is not stopped before 15000 ms; the recognizer may
        /// treat these extras only as hints.
        /// </summary>
        public void Start()
        {
            try
            {
                if (IsMicrophoneAvailable)
                {
                    var voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                    voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                    voiceIntent.PutExtra(RecognizerIntent.ExtraCallingPackage, "this package");
                    voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);

                    voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 4000);
                    voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 4000);
                    voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputMinimumLengthMillis, 15000);
                    speechRecognizer.StartListening(voiceIntent);
                }
                else
                {
                    talrarelDatabaseLogging.LogMessage("talrarelSpeechToText Droid: Start, Microphone not available.", talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
            }
            catch(Exception ex)
            {
                talrarelDatabaseLogging.LogMessage("talrarelSpeechToText iOS: Start, " + ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// StopListening ends audio capture, and what was heard so far is still recognised and
        /// reported through OnResults.
        /// </summary>
        public void Stop()
        {
            if (speechRecognizer != null)
            {
                speechRecognizer.StopListening();
            }
        }

        private void ActivityVoice_PermissionResult(object sender, PermissionResultEventArgs e)
        {
            // The microphone permission is read from the system, whichever request completed.
            isMicrophoneAvailable = ContextCompat.CheckSelfPermission(activityVoice,
                Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Granted;
            // Raised after every permission result so that bindings re-read IsMicrophoneAvailable,
            // even when it has not changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMicrophoneAvailable)));
        }

        /// <summary>
        /// Only the first match is used, since Start asks for one result, and it is marked final;
        /// an empty match list instead raises a fixed message marked not final.
        /// </summary>
        public void OnResults(Bundle results)
        {
            var matches = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);

            if (matches.Count != 0)
            {
                SetTextChanged(matches[0], true);
            }
            else
            {
                SetTextChanged("No speech was recognised", false);
            }
        }

        /// <summary>
        /// isFinal lets subscribers tell recognised text apart from messages and error names.
        /// </summary>
        void SetTextChanged(string text, bool isFinal = false)
        {
            TextChanged?.Invoke(this, new EventArgsVoiceRecognition(text, isFinal));
        }

        // Android speech to text native stuffs

        public void OnBeginningOfSpeech()
        {
            isListening = true;
            // isListening_Old holds the last value announced, so PropertyChanged fires only when
            // the value actually changes.
            if (isListening_Old != isListening)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsListening)));
            }
            isListening_Old = isListening;
        }

        public void OnBufferReceived(byte[] buffer)
        {
           
        }

        public void OnEndOfSpeech()
        {
            isListening = false;
            if (isListening_Old != isListening)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsListening)));
            }
            isListening_Old = isListening;
        }

        public void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            // The error's enum name is sent as non-final text, so subscribers see errors through
            // TextChanged rather than through a separate event.
            SetTextChanged(error.ToString(), false);
        }

        /// <summary>
        /// The remaining callbacks exist only because IRecognitionListener requires them; events,
        /// partial results, readiness and volume levels are ignored.
        /// </summary>
        public void OnEvent(int eventType, Bundle @params)
        {
        }

        public void OnPartialResults(Bundle partialResults)
        {
        }

        public void OnReadyForSpeech(Bundle @params)
        {
        }

        public void OnRmsChanged(float rmsdB)
        {
        }
    }
}
