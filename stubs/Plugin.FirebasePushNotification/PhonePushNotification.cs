// Stands in for Plugin.FirebasePushNotification (not served here): the phone's push service. It
// keeps the topics the app subscribed to; Deliver hands the app a notification as it arrives.
// The phone has no notification shade, so none is ever opened from it.
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class PhonePushNotification : IFirebasePushNotification
    {
        readonly List<string> topics = new List<string>();

        internal PhonePushNotification()
        {
        }

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

#pragma warning disable CS0067
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
#pragma warning restore CS0067

        /// <summary>
        /// The topics subscribed to, in the order they were first subscribed.
        /// </summary>
        public string[] SubscribedTopics
        {
            get { lock (topics) return topics.ToArray(); }
        }

        public void Subscribe(string topic)
        {
            lock (topics)
            {
                if (!topics.Contains(topic))
                    topics.Add(topic);
            }
        }

        public void UnsubscribeAll()
        {
            lock (topics)
            {
                topics.Clear();
            }
        }

        /// <summary>
        /// The app that listened has gone (the phone starts an app again): nobody listens.
        /// </summary>
        public void Forget()
        {
            OnNotificationReceived = null;
            OnNotificationOpened = null;
        }

        /// <summary>
        /// A notification arrives while the app runs: OnNotificationReceived gets its data, with
        /// "title" and "body".
        /// </summary>
        public void Deliver(string title, string body)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(Data(title, body)));
        }

        static IDictionary<string, object> Data(string title, string body)
        {
            return new Dictionary<string, object>
            {
                { "title", title },
                { "body", body }
            };
        }
    }
}
