// Stand-in for Plugin.Media's MediaFile (Xam.Plugin.Media), not served by any registry: a picked file.
namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
