// Stand-in for Xamarin.Firebase.Messaging, which needs the Android workload and Google's servers:
// the phone's topic subscriptions, and the delivery of a data message sent to a topic.
using System;
using System.Collections.Generic;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        readonly HashSet<string> topics = new HashSet<string>();

        public void SubscribeToTopic(string topic)
        {
            topics.Add(topic);
            Console.WriteLine($"subscribed: {topic}");
        }

        public void UnsubscribeFromTopic(string topic)
        {
            topics.Remove(topic);
            Console.WriteLine($"unsubscribed: {topic}");
        }

        /// <summary>A data message sent to the topic reaches a new instance of the app's messaging service when the phone is subscribed to it.</summary>
        internal void Send(string topic, IDictionary<string, string> data)
        {
            if (topics.Contains(topic))
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(Application.Receiver("com.google.firebase.MESSAGING_EVENT"));
                service.OnMessageReceived(new RemoteMessage(data));
            }
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        /// <summary>Only the keys that were sent: reading another throws.</summary>
        public IDictionary<string, string> Data { get; }
    }
}
