using System;
using System.Collections.Generic;
using System.Threading;
using UPTK_Extension;

namespace FensaRa.Uptk
{
    /// <summary>
    /// Standard-interface subscriber: raises NewSubscriberMessage for every message (on the
    /// worker thread) and keeps responses by request id, so a response that arrives before
    /// waitForStdIntResponse is called is still found.
    /// </summary>
    public class PubSubSubscriber_StdInt : PubSubSubscriber<UPTK_Extension_Wrapper.IPSStandardMessage>
    {
        public delegate void NewSubscriberMessageHandler(object sender, UPTK_Extension_Wrapper.IPSStandardMessage newmsg);
        public event NewSubscriberMessageHandler NewSubscriberMessage;

        private readonly Dictionary<int, UPTK_Extension_Wrapper.IPSStandardMessage> m_Responses = new Dictionary<int, UPTK_Extension_Wrapper.IPSStandardMessage>();

        public override void newMessage(UPTK_Extension_Wrapper.IPSStandardMessage newmsg)
        {
            if (newmsg.messageType == (int)UPTK_Extension_Wrapper.StdIntMessageTypes.STDINT_MESSAGE_RESPONSE)
            {
                lock (m_Responses)
                {
                    m_Responses[newmsg.idMessage] = newmsg;
                    Monitor.PulseAll(m_Responses);
                }
            }
            NewSubscriberMessage?.Invoke(this, newmsg);
        }

        /// <summary>
        /// Waits up to timeout milliseconds for the response to request id. On timeout msg is set
        /// to null and false is returned.
        /// </summary>
        public bool waitForStdIntResponse(int id, int timeout, ref UPTK_Extension_Wrapper.IPSStandardMessage msg)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            lock (m_Responses)
            {
                while (!m_Responses.ContainsKey(id))
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                    {
                        msg = null;
                        return false;
                    }
                    Monitor.Wait(m_Responses, left);
                }
                msg = m_Responses[id];
                m_Responses.Remove(id);
                return true;
            }
        }
    }
}
