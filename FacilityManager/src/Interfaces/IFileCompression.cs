/*
 * Compresses a file given as bytes and returns the resulting bytes.
 */
namespace FacilityManager.Interfaces
{
    public interface IFileCompression
    {
		byte[] CompressFile(byte[] file);
    }
}
