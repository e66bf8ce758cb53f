/*
 * Holds one device's MAC, topologic, name, type, liveness flag and uid, and serializes them as a
 * single device element through a caller-supplied XmlWriter.
 */
using System.Xml;

namespace BrinoRex
{
    public class deviceInfo
    {
        public string uid = "";
        public string mac;
        public string topologic;
        public int deviceType; 
        public string name;
        public bool isAlive;

        public deviceInfo()
        {
            mac = topologic = name =  "";
            deviceType = 28;
        }

        /// <summary>
        /// The uid keeps its empty-string initializer and isAlive stays false, since this
        /// constructor sets neither.
        /// </summary>
        public deviceInfo(string m, string t, string n, int dt)
        {
            deviceType = dt;
            mac = m;
            name = n;
            topologic = t;
        }

        /// <summary>
        /// Children are written in a fixed order, with isAlive written as bool.ToString text
        /// ("True"/"False"); the writer is flushed after the element closes.
        /// </summary>
        public void toXml(XmlWriter writer)
        {
            writer.WriteStartElement("device");
            writer.WriteElementString("name", this.name);
            writer.WriteElementString("mac", this.mac);
            writer.WriteElementString("topologic", this.topologic);
            writer.WriteElementString("deviceType", this.deviceType + "");
            writer.WriteElementString("isAlive", this.isAlive.ToString());
            writer.WriteElementString("uid", this.uid);
            writer.WriteEndElement();

            writer.Flush();
        }

    }
}
