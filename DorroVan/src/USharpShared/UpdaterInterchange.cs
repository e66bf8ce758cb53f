/*
 * Turns updater settings into an encrypted text blob and back. UpdaterParams holds the values and
 * offers static format checks, plus an expiry check against a server's time. UpdaterInterchange
 * serializes the parameters to XML, encrypts the XML with StringCipher and can write it to a
 * temporary file. The Unpack methods reverse those steps with the same passphrase, so both sides
 * must agree on the passphrase and on the UpdaterParams shape.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace USharpShared
{
    /// <summary>
    /// XmlSerializer writes every public read/write property, so a new property is carried
    /// automatically only if it keeps a public getter and setter.
    /// </summary>
    [System.Serializable]
    public class UpdaterParams
    {
        public string MacInterface { get; set; }
        public string MupVersion { get; set; }
        public string IupgVersion { get; set; }
        public string CloudEnvironment { get; set; }
        public string HtpDateServer { get; set; }
        public long ExpirationTime { get; set; }
        public string RelaunchCommand { get; set; }
        public string SuccessfulUpdateRelaunchCommand { get; set; }
        public string DescriptorList { get; set; }
        public bool UseSimplifiedMode { get; set; }
        public string Language { get; set; }
        public string CloudRegion { get; set; }

        /// <summary>
        /// Accepts six two-digit hex groups separated by colons, in either letter case. Hyphen
        /// separators fail.
        /// </summary>
        public static bool CheckFormatMacInterface(string value)
        {
            string validationPattern = "^([0-9A-Fa-f]{2}:){5}[0-9A-Fa-f]{2}$";
            return Regex.IsMatch(value, validationPattern);
        }

        public static bool CheckFormatMupVersion(string value)
        {
            // There is no end anchor, so "1.2.3" and "1.2.3-beta" both pass, while
            // CheckFormatIupgVersion accepts only exactly three numeric parts.
            string validationPattern = @"^\d+\.\d+\.\d+";
            return Regex.IsMatch(value, validationPattern);
        }

        public static bool CheckFormatIupgVersion(string value)
        {
            string validationPattern = @"^\d+\.\d+\.\d+$";
            return Regex.IsMatch(value, validationPattern);
        }

        public static bool CheckFormatCloudEnviroment(string value)
        {
            // Only an exact lowercase match passes, so "Release" fails.
            string validationPattern = @"^(debug|release|qac)$";
            return Regex.IsMatch(value, validationPattern);
        }

        public static bool CheckFormatLanguage(string value)
        {
            // Accepts the language-region form, such as "en-US". "en-us" or "en" alone fail.
            string validationPattern = @"^[a-z]{2,3}-[A-Z]{2,3}$";
            return Regex.IsMatch(value, validationPattern);
        }

        /// <summary>
        /// Returns (valid, server time). valid needs a positive server time strictly below
        /// ExpirationTime: an ExpirationTime of 1000 with a server time of 999 is valid, and with
        /// 1000 it is not. A missing Date header (0) or a failure (-1) is never valid, and -2
        /// remains only if the await itself throws.
        /// </summary>
        public async Task<System.Tuple<bool, long>> CheckExpirationTime()
        {
            long currentTs = -2;
            bool valid = false;
            try
            {
                currentTs = await SharedUtils.GetSecureTimestampFromServer(HtpDateServer);
                valid = (currentTs > 0) && (ExpirationTime > currentTs);
            }
            catch
            {
                
            }

            return System.Tuple.Create(valid, currentTs);
        }

        public byte[] DecodeDescriptorList()
        {
            if ((DescriptorList == null) || (DescriptorList == string.Empty))
                throw new System.Exception("Descriptor List not set!");

            // Content that is not Base64 throws FormatException here.
            return System.Convert.FromBase64String(DescriptorList);
        }
    }

    public class UpdaterInterchange
    {
        public const int VALIDITY_TIMEOUT_SECS = 20;

        public static string Pack(UpdaterParams parameters)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(UpdaterParams));
            string cleantext;

            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize (writer, (UpdaterParams) parameters);
                cleantext = writer.ToString();
            }

            return SharedUtils.StringCipher.ForkEncrypt(cleantext, "ENCRYPTION_KEY_PLACEHOLDER");
        }

        public static string PackToFile(UpdaterParams data)
        {
            // GetTempFileName creates an empty file and returns its path. Nothing here deletes it
            // later.
            string outFile = System.IO.Path.GetTempFileName();
            string encryptedData = Pack(data);

            System.IO.File.WriteAllText(outFile, encryptedData);

            return outFile;
        }

        public static UpdaterParams UnPackFromFile(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
                throw new System.IO.FileNotFoundException(fileName);

            return Unpack(System.IO.File.ReadAllText(fileName));
        }

        public static UpdaterParams Unpack(string encryptedData)
        {
            // ForkDecrypt returns an empty string on failure, and deserializing that throws. A
            // wrong passphrase or a corrupt blob therefore ends in an exception here, not in an
            // empty object.
            string cleartext = SharedUtils.StringCipher.ForkDecrypt(encryptedData, "ENCRYPTION_KEY_PLACEHOLDER");

            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(UpdaterParams));

            using (StringReader reader = new StringReader(cleartext))
            {
                return (UpdaterParams) serializer.Deserialize(reader);
            }
        }
    }
}
