// Stand-in for the Android host (Mono.Android), namespace Android: the manifest permission names and the
// framework resource ids that the Android projects use.
namespace Android
{
    public sealed class Manifest
    {
        private Manifest()
        {
        }

        /// <summary>
        /// Only some of Android's permission names are defined here, whereas the real
        /// Manifest.Permission has many more.
        /// </summary>
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BodySensors = "android.permission.BODY_SENSORS";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string GetAccounts = "android.permission.GET_ACCOUNTS";
            public const string ProcessOutgoingCalls = "android.permission.PROCESS_OUTGOING_CALLS";
            public const string ReadCallLog = "android.permission.READ_CALL_LOG";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string ReadSms = "android.permission.READ_SMS";
            public const string ReceiveMms = "android.permission.RECEIVE_MMS";
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
            public const string ReceiveWapPush = "android.permission.RECEIVE_WAP_PUSH";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string SendSms = "android.permission.SEND_SMS";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string UseSip = "android.permission.USE_SIP";
            public const string WriteCallLog = "android.permission.WRITE_CALL_LOG";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        private Resource()
        {
        }

        public static class Id
        {
            /// <summary>
            /// The frame inside every window's decor view that holds the content view.
            /// </summary>
            public const int Content = 16908290;
        }
    }
}
