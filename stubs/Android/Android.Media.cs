// Stand-in for the Android host (Mono.Android), namespace Android.Media: the EXIF orientation of a JPEG file,
// the default notification sound, and a recorder and player for a device whose microphone hears nothing:
// the recorder writes silence (16-bit mono WAV at 8 kHz) for as long as it ran, the player plays a WAV file's
// length in real time.
using System;
using System.IO;
using System.Text;
using Android.Host;

namespace Android.Media
{
    /// <summary>
    /// Recorder and player keep no audio, only clock times: MediaRecorder.Stop turns the time since
    /// Start, capped by the maximum duration, into a count of zero samples, and MediaPlayer adds
    /// the time since Start to what earlier runs played. A recording made here is therefore a WAV
    /// file that the player's Prepare can read. ExifInterface reads its one tag once, in the
    /// constructor. Unlike Android, the recorder ignores the chosen format and encoder, and the
    /// player opens only WAV files.
    /// </summary>
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        private readonly int? orientation;

        public ExifInterface(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                orientation = ReadOrientation(stream);
        }

        /// <summary>
        /// Any tag but Orientation gives null in this stub, unlike Android's ExifInterface, which
        /// also reads the file's other EXIF tags.
        /// </summary>
        public string GetAttribute(string tag)
        {
            return tag == TagOrientation && orientation.HasValue ? orientation.Value.ToString() : null;
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            return tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;
        }

        // Walks the JPEG segments to the APP1 "Exif" block and reads tag 0x0112 of its first IFD.
        private static int? ReadOrientation(Stream stream)
        {
            var reader = new BinaryReader(stream);
            if (stream.Length < 4 || reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
                return null;
            while (stream.Position + 4 <= stream.Length)
            {
                if (reader.ReadByte() != 0xFF)
                    return null;
                var marker = reader.ReadByte();
                if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF)
                    continue;
                if (marker == 0xDA || marker == 0xD9)
                    return null;
                var length = (reader.ReadByte() << 8) | reader.ReadByte();
                if (length < 2 || stream.Position + length - 2 > stream.Length)
                    return null;
                var segment = reader.ReadBytes(length - 2);
                if (marker == 0xE1 && segment.Length > 14 && Encoding.ASCII.GetString(segment, 0, 6) == "Exif\0\0")
                    return ReadTiffOrientation(segment, 6);
            }
            return null;
        }

        private static int? ReadTiffOrientation(byte[] data, int tiff)
        {
            bool little;
            if (data[tiff] == 'I' && data[tiff + 1] == 'I')
                little = true;
            else if (data[tiff] == 'M' && data[tiff + 1] == 'M')
                little = false;
            else
                return null;
            int U16(int at) => little ? data[at] | (data[at + 1] << 8) : (data[at] << 8) | data[at + 1];
            int U32(int at) => little ? U16(at) | (U16(at + 2) << 16) : (U16(at) << 16) | U16(at + 2);

            var ifd = tiff + U32(tiff + 4);
            if (ifd + 2 > data.Length)
                return null;
            var count = U16(ifd);
            for (int i = 0; i < count; i++)
            {
                var entry = ifd + 2 + i * 12;
                if (entry + 12 > data.Length)
                    return null;
                if (U16(entry) == 0x0112)
                    return U16(entry + 8);
            }
            return null;
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Notification:
                    return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                case RingtoneType.Alarm:
                    return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                default:
                    return Android.Net.Uri.Parse("content://settings/system/ringtone");
            }
        }
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1
    }

    public enum OutputFormat
    {
        Default = 0,
        Mpeg4 = 2
    }

    public enum AudioEncoder
    {
        Default = 0,
        Aac = 3
    }

    public class MediaRecorder : Java.Lang.Object
    {
        private const int SampleRate = 8000;

        private string outputFile;
        private int maxDurationMs;
        private bool prepared;
        private DateTime? started;

        public AudioSource AudioSource { get; private set; }

        public OutputFormat OutputFormat { get; private set; }

        public AudioEncoder AudioEncoder { get; private set; }

        public void SetAudioSource(AudioSource audioSource)
        {
            AudioSource = audioSource;
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
            OutputFormat = outputFormat;
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
            AudioEncoder = audioEncoder;
        }

        public void SetOutputFile(string path)
        {
            outputFile = path;
        }

        /// <summary>
        /// 0 or less means no limit.
        /// </summary>
        public void SetMaxDuration(int maxDurationMs)
        {
            this.maxDurationMs = maxDurationMs;
        }

        public void Prepare()
        {
            if (outputFile == null)
                throw new InvalidOperationException("No output file");
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
                throw new InvalidOperationException("Start called before Prepare");
            started = DateTime.UtcNow;
        }

        /// <summary>
        /// Writes the recording: silence as long as the time since Start, up to the maximum
        /// duration.
        /// </summary>
        public void Stop()
        {
            if (started == null)
                throw new InvalidOperationException("Stop called before Start");
            var ms = (long)(DateTime.UtcNow - started.Value).TotalMilliseconds;
            if (maxDurationMs > 0 && ms > maxDurationMs)
                ms = maxDurationMs;
            started = null;
            WriteSilence(outputFile, (int)(ms * SampleRate / 1000));
        }

        public void Reset()
        {
            outputFile = null;
            maxDurationMs = 0;
            prepared = false;
            started = null;
        }

        public void Release()
        {
            Reset();
        }

        private static void WriteSilence(string path, int samples)
        {
            var dataBytes = samples * 2;
            using (var writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                writer.Write(new byte[dataBytes]);
            }
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        private string dataSource;
        private DateTime? started;
        private long playedMs;

        public bool Looping { get; set; }

        /// <summary>
        /// The prepared file's length in milliseconds.
        /// </summary>
        public int Duration { get; private set; }

        public int CurrentPosition
        {
            get
            {
                var ms = playedMs + (started.HasValue ? (long)(DateTime.UtcNow - started.Value).TotalMilliseconds : 0);
                if (Looping && Duration > 0)
                    return (int)(ms % Duration);
                return (int)Math.Min(ms, Duration);
            }
        }

        public bool IsPlaying => started.HasValue && (Looping || CurrentPosition < Duration);

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new Java.IO.IOException("setDataSource failed: " + path);
            dataSource = path;
        }

        /// <summary>
        /// Reads the length from the WAV header; other files can't be played here.
        /// </summary>
        public void Prepare()
        {
            if (dataSource == null)
                throw new InvalidOperationException("No data source");
            using (var reader = new BinaryReader(File.OpenRead(dataSource)))
            {
                if (reader.BaseStream.Length < 12 || Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    throw new Java.IO.IOException("Prepare failed.: status=0x1");
                reader.ReadInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    throw new Java.IO.IOException("Prepare failed.: status=0x1");
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    var size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        var fmt = reader.ReadBytes(size);
                        byteRate = BitConverter.ToInt32(fmt, 8);
                    }
                    else if (id == "data")
                    {
                        Duration = byteRate > 0 ? (int)(size * 1000L / byteRate) : 0;
                        playedMs = 0;
                        return;
                    }
                    else
                        reader.BaseStream.Seek(size, SeekOrigin.Current);
                }
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            }
        }

        /// <summary>
        /// After Stop, this stub goes on from the position already played. In Android, a stopped
        /// MediaPlayer must be prepared again before Start.
        /// </summary>
        public void Start()
        {
            if (!started.HasValue)
                started = DateTime.UtcNow;
        }

        public void Stop()
        {
            if (started.HasValue)
                playedMs += (long)(DateTime.UtcNow - started.Value).TotalMilliseconds;
            started = null;
        }

        public void Reset()
        {
            started = null;
            playedMs = 0;
            dataSource = null;
            Duration = 0;
        }

        public void Release()
        {
            Reset();
        }
    }
}
