// Stands in for Plugin.Fingerprint (not served here): CrossFingerprint.Current, the app's
// fingerprint sensor; Phone is the same object seen from the phone, which answers requests.
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static readonly PhoneFingerprint phone = new PhoneFingerprint();

        public static IFingerprint Current => phone;

        public static PhoneFingerprint Phone => phone;
    }
}
