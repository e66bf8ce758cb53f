/*
 * Maps the manifest XML: a root item element whose version, url, belbedexCloud and mandatory
 * children fill these properties. mandatory must hold an XML boolean such as true or 1.
 */
using System.Xml;
using System.Xml.Serialization;

namespace USharpShared
{
    [XmlRoot(ElementName="item")]
    public class ManifestItem
    {
        [XmlElement(ElementName="version")]
        public string version { get; set; }
        [XmlElement(ElementName="url")]
        public string url { get; set; }
        [XmlElement(ElementName="belbedexCloud")]
        public string belbedexCloud { get; set; }
        [XmlElement(ElementName="mandatory")]
        public bool mandatory { get; set; }
    }
}
