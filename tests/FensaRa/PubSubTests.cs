using FensaRa;
using FensaRa.Uptk;
using UPTK_Extension;
using Xunit;

namespace Tests.FensaRa
{
    public class PubSubTests
    {
        private static UPTK_Extension_Wrapper.IPSStandardMessage response(int id)
        {
            UPTK_Extension_Wrapper.IPSStandardMessage msg = new UPTK_Extension_Wrapper.IPSStandardMessage();
            msg.messageType = (int)UPTK_Extension_Wrapper.StdIntMessageTypes.STDINT_MESSAGE_RESPONSE;
            msg.idMessage = id;
            msg.component = "DIAGNOSTIC_STANDARD_INTERFACE";
            msg.response = "ok";
            return msg;
        }

        [Fact]
        public void ResponseArrivedBeforeTheWaitIsKeptAndAnUnansweredWaitTimesOut()
        {
            PubSubPublisher<UPTK_Extension_Wrapper.IPSStandardMessage> publisher = new PubSubPublisher<UPTK_Extension_Wrapper.IPSStandardMessage>();
            PubSubSubscriber_StdInt subscriber = new PubSubSubscriber_StdInt();
            subscriber.setPublisher(publisher);
            subscriber.subscribeToTopic("DIAGNOSTIC_STANDARD_INTERFACE");
            int raised = 0;
            subscriber.NewSubscriberMessage += (s, m) => raised++;
            try
            {
                publisher.publish("DIAGNOSTIC_STANDARD_INTERFACE", response(7));
                publisher.publish("SYSTEM_LOG_STANDARD_INTERFACE", response(8));
                System.Threading.Thread.Sleep(300);

                UPTK_Extension_Wrapper.IPSStandardMessage msg = null;
                Assert.True(subscriber.waitForStdIntResponse(7, 1000, ref msg));
                Assert.Equal(7, msg.idMessage);
                Assert.False(subscriber.waitForStdIntResponse(8, 200, ref msg));
                Assert.Null(msg);
                Assert.Equal(1, raised);
            }
            finally
            {
                subscriber.Dispose();
            }
        }
    }
}
