/*
 * Bundles a JSONChannel, a JSONDevice and an integer aptNumber, all filled by the constructor,
 * into one object.
 */
namespace FendaTia.JSONElements
{
    public class ChannelPrintInfo
    {
        public JSONChannel jChannel;
        public JSONDevice   jDevice;
        public int aptNumber;
        public ChannelPrintInfo(JSONChannel chan, JSONDevice dev, int aptNo)
        {
            jChannel = chan;
            jDevice = dev;
            aptNumber = aptNo;
        }
    }
}
