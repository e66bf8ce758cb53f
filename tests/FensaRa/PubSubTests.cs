using System.Threading;
using FensaRa.Uptk;
using UPTK_Extension;
using Xunit;

namespace Tests.FensaRa
{
    /// <summary>
    /// Requests to the device stand-in's entrance panel, answered through the native callback and
    /// UPTKManager's publisher, as the diagnostic panel waits for them.
    /// </summary>
    [Collection("Uptk")]
    public class PubSubTests
    {
        private static int send(string component, string command)
        {
            UPTK_Extension_Wrapper.IPSStandardMessage msg = new UPTK_Extension_Wrapper.IPSStandardMessage();
            msg.component = component;
            msg.command = command;
            msg.subCommand = "";
            msg.parameter = "02:00:00:00:00:11";
            return msg.SendCommand();
        }

        [Fact]
        public void ResponseArrivedBeforeTheWaitIsKeptAndAnUnansweredWaitTimesOut()
        {
            PubSubSubscriber_StdInt subscriber = new PubSubSubscriber_StdInt();
            subscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
            subscriber.subscribeToTopic("DIAGNOSTIC_STANDARD_INTERFACE");
            try
            {
                int asked = send("DIAGNOSTIC_STANDARD_INTERFACE", "GetSystemId");
                // Answered on a topic this subscriber did not subscribe to.
                int other = send("SYSTEM_LOG_STANDARD_INTERFACE", "GetSystemId");
                Thread.Sleep(300);

                UPTK_Extension_Wrapper.IPSStandardMessage msg = null;
                Assert.True(subscriber.waitForStdIntResponse(asked, 1000, ref msg));
                Assert.Equal("ok", msg.response);
                Assert.False(subscriber.waitForStdIntResponse(other, 200, ref msg));
                Assert.Null(msg);
            }
            finally
            {
                subscriber.Dispose();
            }
        }
    }
}
