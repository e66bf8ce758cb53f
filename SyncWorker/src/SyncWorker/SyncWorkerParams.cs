using System;
using System.IO;
using System.Xml.Serialization;
using USharpShared;

namespace SyncWorker
{
    /// <summary>
    /// The packed argument of SyncWorker: the fields of ResidentsWorkerParams and the command started
    /// after a successful sync. Property names become XML element names in the packed data.
    /// </summary>
    [Serializable]
    public class SyncWorkerParams : ResidentsWorkerParams
    {
        public string LaunchCommand { get; set; }
    }

    /// <summary>
    /// Packs SyncWorkerParams the way ResidentsWorkerInterchange packs its parameters: XML, encrypted
    /// with the same key. Pack and Unpack must use the same key.
    /// </summary>
    public class SyncWorkerInterchange
    {
        public static string Pack(SyncWorkerParams parameters)
        {
            var xmlSerializer = new XmlSerializer(typeof(SyncWorkerParams));
            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, parameters);
                return SharedUtils.StringCipher.ForkEncrypt(stringWriter.ToString(), "CIPHER_KEY_PLACEHOLDER");
            }
        }

        public static SyncWorkerParams Unpack(String encryptedData)
        {
            var decryptedData = SharedUtils.StringCipher.ForkDecrypt(encryptedData, "CIPHER_KEY_PLACEHOLDER");
            var xmlSerializer = new XmlSerializer(typeof(SyncWorkerParams));
            using (var stringReader = new StringReader(decryptedData))
            {
                return (SyncWorkerParams)xmlSerializer.Deserialize(stringReader);
            }
        }
    }
}
