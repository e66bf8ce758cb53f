/*
 * Parses a date-time report from XML into plain fields.
 */
#region

using System.Xml;
using UtilityClass;

#endregion

namespace BrinoRex
{
    public class DiagnosticDateTimeInfo
    {
        public string MACAddress = "";

        public long localTimeStampInSeconds;
        public long tzOffsetInSeconds;
        public long uptimeInInSeconds;
        /// <summary>
        /// Reads the root element's device, localTime, tzOffset and uptime attributes. A missing
        /// attribute makes Attributes return null and then throws, and a non-numeric value makes
        /// long.Parse throw.
        /// </summary>
        public static DiagnosticDateTimeInfo fromXml(string xmlData)
        {
            DiagnosticDateTimeInfo info = new DiagnosticDateTimeInfo();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlData);
            info.MACAddress = xmlDoc.DocumentElement.Attributes["device"].Value;
            info.localTimeStampInSeconds = long.Parse(xmlDoc.DocumentElement.Attributes["localTime"].Value);
            info.tzOffsetInSeconds = long.Parse(xmlDoc.DocumentElement.Attributes["tzOffset"].Value);
            info.uptimeInInSeconds = long.Parse(xmlDoc.DocumentElement.Attributes["uptime"].Value);

            return info;

        }

    }


}
