// Stand-in for the Xamarin.Forms Android platform: keeps Application.Properties in the file
// PropertyStore.forms in the app's files folder, written with the DataContractSerializer as binary XML, as
// the Android platform does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Android.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class Deserializer : IDeserializer
    {
        private const string PropertyStoreFile = "PropertyStore.forms";
        /// <summary>
        /// The platform class has no such counter. It goes up before Task.Run queues a write and
        /// down in that task's finally, so DeviceLooper.WaitForIdle, through HasPendingWrites,
        /// waits out every write, even a failing one.
        /// </summary>
        private static int pendingWrites;

        /// <summary>
        /// A write of the properties is under way.
        /// </summary>
        internal static bool HasPendingWrites => System.Threading.Volatile.Read(ref pendingWrites) > 0;

        private static string StorePath => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, PropertyStoreFile);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            string path = StorePath;
            return Task.Run(() =>
            {
                if (!File.Exists(path))
                    return null;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    if (stream.Length == 0)
                        return null;
                    using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                    {
                        try
                        {
                            var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                            return (IDictionary<string, object>)serializer.ReadObject(reader);
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine("Could not deserialize properties: " + e.Message);
                            Log.Warning("Xamarin.Forms PropertyStore", $"Exception while reading Application properties: {e}");
                        }
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Writes a copy of the properties to a temporary file and then moves it over the store, so
        /// a failed write leaves the old store in place.
        /// </summary>
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            // This stub always writes, even an empty dictionary when no store file exists yet; the
            // platform skips that write.
            properties = new Dictionary<string, object>(properties);
            string path = StorePath;
            System.Threading.Interlocked.Increment(ref pendingWrites);
            return Task.Run(() =>
            {
                try
                {
                    Write(path, properties);
                }
                finally
                {
                    System.Threading.Interlocked.Decrement(ref pendingWrites);
                }
            });
        }

        private static void Write(string path, IDictionary<string, object> properties)
        {
            string temp = path + ".tmp";
            using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    serializer.WriteObject(writer, properties);
                    writer.Flush();
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Could not serialize properties: " + e.Message);
                    Log.Warning("Xamarin.Forms PropertyStore", $"Exception while writing Application properties: {e}");
                    return;
                }
            }
            File.Move(temp, path, true);
        }
    }
}
