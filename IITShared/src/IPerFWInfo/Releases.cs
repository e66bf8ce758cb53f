using System.Collections.Generic;
using System.Xml.Serialization;

namespace IITShared.IPerFWInfo
{
    // XML classes of the firmware manifest (getManifest.php?version=v3, cached as manifest.xml)
    // read by IPerFWInfoManager.FromXml<Releases>.

    [XmlRoot(ElementName = "Device")]
    public class Device
    {
        [XmlAttribute(AttributeName = "model")]
        public string Model { get; set; }
        [XmlAttribute(AttributeName = "regex")]
        public string Regex { get; set; }
        /// <summary>Expected firmware of the model in this release.</summary>
        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "Devices")]
    public class Devices
    {
        [XmlElement(ElementName = "Device")]
        public List<Device> Device { get; set; } = new List<Device>();
    }

    [XmlRoot(ElementName = "Release_date")]
    public class Release_date
    {
        [XmlElement(ElementName = "Month")]
        public string Month { get; set; }
        [XmlElement(ElementName = "Day")]
        public string Day { get; set; }
        [XmlElement(ElementName = "Year")]
        public string Year { get; set; }
    }

    [XmlRoot(ElementName = "Latest_version")]
    public class Latest_version
    {
        [XmlElement(ElementName = "Status")]
        public string Status { get; set; }
        [XmlElement(ElementName = "Version")]
        public string Version { get; set; }
        [XmlElement(ElementName = "Uptk_version")]
        public string Uptk_version { get; set; }
        [XmlElement(ElementName = "Scl_version")]
        public string Scl_version { get; set; }
        /// <summary>Firmware package (mup) URLs of the release.</summary>
        [XmlElement(ElementName = "Url_mup")]
        public string[] Url_mup { get; set; }
        [XmlElement(ElementName = "Devices")]
        public Devices Devices { get; set; } = new Devices();
        [XmlElement(ElementName = "Release_date")]
        public Release_date Release_date { get; set; }
    }

    /// <summary>The installer-tools zip of a release family; Text is its build, e.g. "2.2.0-30".</summary>
    [XmlRoot(ElementName = "IIT_Info")]
    public class IITZip
    {
        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "Release")]
    public class Release
    {
        [XmlElement(ElementName = "Realm")]
        public string Realm { get; set; }
        [XmlElement(ElementName = "Family")]
        public string Family { get; set; }
        [XmlElement(ElementName = "Latest_version")]
        public Latest_version Latest_version { get; set; }
        [XmlElement(ElementName = "IIT_Info")]
        public IITZip IIT_Info { get; set; }
    }

    [XmlRoot(ElementName = "Releases")]
    public class Releases
    {
        [XmlElement(ElementName = "Release")]
        public List<Release> Release { get; set; } = new List<Release>();
    }
}
