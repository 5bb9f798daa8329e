// Stand-in for the Android host (Mono.Android), namespace Android.Speech: the recognizer keeps its listener
// and the intent it was started with; with no microphone here it recognises nothing by itself.
using Android.Content;
using Android.OS;

namespace Android.Speech
{
    public enum SpeechRecognizerError
    {
        NetworkTimeout = 1,
        Network = 2,
        Audio = 3,
        Server = 4,
        Client = 5,
        SpeechTimeout = 6,
        NoMatch = 7,
        RecognizerBusy = 8,
        InsufficientPermissions = 9
    }

    public interface IRecognitionListener
    {
        void OnBeginningOfSpeech();

        void OnBufferReceived(byte[] buffer);

        void OnEndOfSpeech();

        void OnError([Android.Runtime.GeneratedEnum] SpeechRecognizerError error);

        void OnEvent(int eventType, Bundle @params);

        void OnPartialResults(Bundle partialResults);

        void OnReadyForSpeech(Bundle @params);

        void OnResults(Bundle results);

        void OnRmsChanged(float rmsdB);
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        private SpeechRecognizer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IRecognitionListener Listener { get; private set; }

        /// <summary>
        /// The intent of the listening in progress, or null.
        /// </summary>
        public Intent ListeningIntent { get; private set; }

        /// <summary>
        /// A null context is kept here; Android rejects it with an exception.
        /// </summary>
        public static SpeechRecognizer CreateSpeechRecognizer(Context context)
        {
            return new SpeechRecognizer(context);
        }

        public void SetRecognitionListener(IRecognitionListener listener)
        {
            Listener = listener;
        }

        /// <summary>
        /// Only the intent is stored: the listener gets no callback, and a null intent is accepted
        /// where Android throws.
        /// </summary>
        public void StartListening(Intent recognizerIntent)
        {
            ListeningIntent = recognizerIntent;
        }

        public void StopListening()
        {
            ListeningIntent = null;
        }
    }

    public class RecognizerIntent : Java.Lang.Object
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraCallingPackage = "calling_package";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputMinimumLengthMillis = "android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS";
    }
}
