/*
 * Fetches an XML manifest over HTTP into a temp file and deserializes it as a ManifestItem. The
 * result is true only when deserialization finishes. Any exception in the request, the write or
 * the parse is caught, which leaves false and a blank ManifestItem.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml.Serialization;

namespace USharpShared
{
    public class ManifestHandler
    {
        public static bool downloadManifestFile(string url, out ManifestItem manifest) {
            bool isOk = false;
            manifest = new ManifestItem();
            string tempFile = Path.GetTempFileName();
            try {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                using (StreamWriter sw = new StreamWriter(tempFile)) {
                    sw.Write(sr.ReadToEnd());
                    // The writer is closed before FromXml reopens the temp file, so the full text
                    // is on disk when it is read.
                    sw.Close();
                    sr.Close();
                    manifest = FromXml<ManifestItem>(tempFile, out isOk);
                }
            }
            catch { }
            return isOk;
        }

        public static bool downloadManifestFile(string runLevel, string url, out ManifestItem manifest) {
            // Appends the run level as a query value, so runLevel beta turns manifest.xml into
            // manifest.xml?level=beta; a URL that already holds ?level is left as it is.
            if (!url.Contains("?level"))
                url = url + "?level=" + runLevel;
            return downloadManifestFile(url, out manifest);
        }

        private static T FromXml<T>(string url, out bool isOk) {
            T item = default(T);
            isOk = false;
            using (StreamReader myReader = new StreamReader(url)) {
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                item = (T)mySerializer.Deserialize(myReader);
                isOk = true;
            }
            return item;
        }

        }
}
