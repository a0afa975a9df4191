// Stands in for Plugin.FirebasePushNotification (not served here): the push service's events and
// topic calls that the app uses.
namespace Plugin.FirebasePushNotification
{
    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        void Subscribe(string topic);

        void UnsubscribeAll();
    }
}
