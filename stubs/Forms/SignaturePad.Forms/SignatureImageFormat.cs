// Stand-in for SignaturePad.Forms' SignatureImageFormat, not served by any registry.
namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }
}
