/*
 * Request body encodings: form URL-encoded or JSON.
 */
namespace TALRAREL.Mobile.Utils
{
    public enum ContentDataType
    {
        FormUrlEncoded,
        JSON
    }
}
