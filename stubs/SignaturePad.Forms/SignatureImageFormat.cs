// Stands in for SignaturePad.Forms (not served here): the image formats a signature is given in.
namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }
}
