namespace FacilityManager.Interfaces
{
    /// <summary>
    /// Platform service that loads an image file and returns it as compressed JPEG bytes.
    /// </summary>
    public interface ICompressImage
    {
        byte[] CompressImage(string FilePath);
    }
}
