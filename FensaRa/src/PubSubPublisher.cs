using System.Collections.Generic;

namespace FensaRa
{
    /// <summary>
    /// Hands each published message to every subscriber of its topic; the subscriber's own worker
    /// thread then passes it to newMessage. A message on a topic nobody subscribed is dropped.
    /// </summary>
    public class PubSubPublisher<T>
    {
        private readonly Dictionary<string, List<PubSubSubscriber<T>>> m_Topics = new Dictionary<string, List<PubSubSubscriber<T>>>();

        public bool subscribeToTopic(string topic, PubSubSubscriber<T> subscriber)
        {
            lock (m_Topics)
            {
                List<PubSubSubscriber<T>> list;
                if (!m_Topics.TryGetValue(topic, out list))
                {
                    list = new List<PubSubSubscriber<T>>();
                    m_Topics[topic] = list;
                }
                if (!list.Contains(subscriber))
                    list.Add(subscriber);
            }
            return true;
        }

        public void publish(string topic, T newmsg)
        {
            List<PubSubSubscriber<T>> list;
            lock (m_Topics)
            {
                if (topic == null || !m_Topics.TryGetValue(topic, out list))
                    return;
                list = new List<PubSubSubscriber<T>>(list);
            }
            foreach (PubSubSubscriber<T> subscriber in list)
                subscriber.addMsgToqueue(topic, newmsg);
        }
    }
}
