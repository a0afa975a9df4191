// Stands in for Plugin.FirebasePushNotification (not served here): CrossFirebasePushNotification
// .Current, the app's push service; Phone is the same object seen from the phone, which delivers
// notifications.
namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        static readonly PhonePushNotification phone = new PhonePushNotification();

        public static IFirebasePushNotification Current => phone;

        public static PhonePushNotification Phone => phone;
    }
}
