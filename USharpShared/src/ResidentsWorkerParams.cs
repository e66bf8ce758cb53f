/*
 * Passes a set of worker settings as one opaque string. Pack serializes ResidentsWorkerParams to
 * XML and encrypts it with SharedUtils.StringCipher. PackToFile stores that string in a new temp
 * file and returns its path, and UnPackFromFile or Unpack reverse these steps. Both directions use
 * the same key literal, so the two sides must keep it identical.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace USharpShared
{
    [Serializable]
    public class ResidentsWorkerParams
    {
        public int SystemId { get; set; }
        public string AdminPwd { get; set; }
        public string InstallerPwd { get; set; }
        public string Family { get; set; }
        public string NorvidorUID { get; set; }
        public string Language { get; set; }
        public string UPTKVersion { get; set; }
        public string SCLVersion { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Environment { get; set; }
        public int CloudRegion { get; set; }
    }

    public class ResidentsWorkerInterchange
    {
        /// <summary>
        /// Pack / encrypt
        /// </summary>
        public static string Pack(ResidentsWorkerParams parameters)
        {
            // Serialize to XML
            var xmlSerializer = new XmlSerializer(typeof(ResidentsWorkerParams));
            string packedData;

            using (var stringWriter = new StringWriter())
            {
                // XmlSerializer writes each public read/write property as an element named after
                // it.
                xmlSerializer.Serialize(stringWriter, parameters);
                packedData = stringWriter.ToString();
            }

            // Encrypt
            return SharedUtils.StringCipher.ForkEncrypt(packedData, "CIPHER_KEY_PLACEHOLDER");
        }

        public static string PackToFile(ResidentsWorkerParams data)
        {

            // GetTempFileName creates an empty, uniquely named file; it is overwritten below and
            // left on disk for the reader.
            var inFile = System.IO.Path.GetTempFileName();
            var dataString = ResidentsWorkerInterchange.Pack(data);
            System.IO.File.WriteAllText(inFile, dataString);

            return inFile;

        }

        public static ResidentsWorkerParams UnPackFromFile(String fileName)
        {

            // Checked here so that a missing file surfaces as a FileNotFoundException carrying the
            // path.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }

            return Unpack(File.ReadAllText(fileName));

        }

        public static ResidentsWorkerParams Unpack(String encryptedData) {

            var decryptedData = SharedUtils.StringCipher.ForkDecrypt(encryptedData, "CIPHER_KEY_PLACEHOLDER");

            // Deserialize
            var xmlSerializer = new XmlSerializer(typeof(ResidentsWorkerParams));

            using (var stringReader = new StringReader(decryptedData))
            {
                // Throws InvalidOperationException if the decrypted text is not valid XML for this
                // type.
                return (ResidentsWorkerParams)xmlSerializer.Deserialize(stringReader);
            }

        }
    }
}
