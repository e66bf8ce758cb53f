/*
 * Static helpers for copying files and directory trees, password-based AES encryption of strings,
 * producing admin passwords, ICMP reachability checks, and reading a server's clock from an HTTP
 * response header. The members do not call each other, apart from the older password method using
 * StringCipher. The only shared state is one HttpClient that every timestamp request reuses.
 * Errors surface differently per method: as exceptions, an empty string, false, or the sentinel
 * values 0 and -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace USharpShared
{
    public class SharedUtils
    {
        /// <summary>
        /// One static client is reused by all calls; a request taking more than five seconds fails,
        /// and GetSecureTimestampFromServer then returns -1.
        /// </summary>
        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// Before overwriting, clears the read-only flag on whichever of source and destination
        /// exist. If clearing it fails, the error is only logged, so File.Copy below may still
        /// throw.
        /// </summary>
        public static void Copy(string src, string dest)
        {
            //https://stackoverflow.com/questions/17514668/filenotfoundexception-on-file-copy-when-file-exists/17514747

            var files = new string[] { src, dest };
            foreach (var file in files)
            {
                if (File.Exists(file))
                {
                    var attributes = File.GetAttributes(file);
                    if (attributes.HasFlag(FileAttributes.ReadOnly))
                    {
                        try
                        {
                            // The flag is known to be set here, so XOR removes it and leaves every
                            // other attribute unchanged.
                            File.SetAttributes(file, attributes ^ FileAttributes.ReadOnly);
                        }
                        catch (Exception e)
                        {
                            Logger.log(e.StackTrace);
                        }
                    }
                }
            }
            // Overwrite is true, so an existing destination is replaced rather than causing an
            // exception.
            File.Copy(src, dest,true);
        }

        public class StringCipher
        {
            // Default passphrase from which the AES key and IV are derived.
            private const string DEFAULT_ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

            /// <summary>
            /// Encrypt a string with AES. Return the cipher text as Base64
            /// </summary>
            /// <param name="clearText">String value to be encrypted</param>
            /// <returns></returns>
            public static string ForkEncrypt(string clearText, string EncryptionKey = DEFAULT_ENCRYPTION_KEY)
            {
                // UTF-16 gives two bytes per character, and ForkDecrypt must decode with the same
                // encoding to get the text back.
                byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
                using (Aes algorithm = Aes.Create())
                {
                    var salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

                    // A fixed salt and the default iteration count mean one passphrase always
                    // gives the same key and IV, so equal plaintexts give equal ciphertexts.
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, salt);

                    // The key is the first 32 bytes (AES-256) and the IV the next 16 from the same
                    // stream; ForkDecrypt requests them in the same order, or decryption fails.
                    algorithm.Key = pdb.GetBytes(32);
                    algorithm.IV = pdb.GetBytes(16);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(clearBytes, 0, clearBytes.Length);
                            // Closing flushes the final padded block into ms before ToArray;
                            // without it the last block would be missing.
                            cs.Close();
                        }
                        clearText = Convert.ToBase64String(ms.ToArray());
                    }
                }
                return clearText;
            }

            /// <summary>
            /// Decrypt a Base64 AES cipher text. Return the clear string, or an empty string if it cannot be decrypted
            /// </summary>
            /// <param name="cipherText">Base64 cipher text produced by ForkEncrypt</param>
            /// <param name="EncryptionKey"></param>
            /// <returns></returns>
            public static string ForkDecrypt(string cipherText, string EncryptionKey = DEFAULT_ENCRYPTION_KEY)
            {
                string decryptedPassword = "";
                // This runs before the try, so a null cipherText throws instead of returning an
                // empty string. Base64 '+' turns into a space after URL form decoding, and this
                // restores it.
                cipherText = cipherText.Replace(" ", "+");
                try
                {
                    byte[] cipherBytes = Convert.FromBase64String(cipherText);

                    using (Aes algorithm = Aes.Create())
                    {
                        var salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

                        Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, salt);

                        algorithm.Key = pdb.GetBytes(32);
                        algorithm.IV = pdb.GetBytes(16);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Write))
                            {
                                cs.Write(cipherBytes, 0, cipherBytes.Length);
                                cs.Close();
                            }
                            decryptedPassword = System.Text.Encoding.Unicode.GetString(ms.ToArray());
                        }
                    }
                    return decryptedPassword;
                }
                catch
                {
                    // Bad Base64, a wrong key or bad padding all end here with the empty string,
                    // because decryptedPassword is set only after a successful decrypt.
                    return decryptedPassword;
                }
            }
        }

        /// <summary>
        /// Copies the files in a directory, and its subdirectories when asked, recursively; throws
        /// DirectoryNotFoundException if the source is missing.
        /// </summary>
        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination inside
            // the source is not copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.       
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is false: an existing target file throws an IOException and stops the
                // copy, and files already copied stay in place.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    CopyDirectory(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// systemID is used only for the zero check and the log line; the password itself is
        /// random.
        /// </summary>
        public static string GenerateAdminPassword(long systemID)
        {
            if (systemID.Equals(0))
                throw new Exception("System ID is ZERO!");

            string preHash;

            // Random, not derived from the system ID, which every device announces.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[32];
                rng.GetBytes(bytes);
                preHash = Convert.ToBase64String(bytes);
                // 32 bytes encode to 44 Base64 characters, so taking 20 never reaches the '='
                // padding; the result may contain '+' and '/'.
                preHash = preHash.Substring(0, 20);

                Logger.log("Auto generating pwd (" + systemID.ToString() + ")");
                return preHash;
            }
        }

        /// <summary>
        /// Deterministic: encrypts the decimal form of the ID and keeps the first 20 Base64
        /// characters. The shortest input, one digit, is 2 bytes, which pads to one 16-byte block
        /// and encodes to 24 characters, so Substring never runs short. Negative IDs are accepted.
        /// </summary>
        public static string OldVersionOfGenerateAdminPassword(long systemID)
        {
            string systemIdString = systemID.ToString();

            if (systemIdString == "0")
                throw new Exception("System ID is ZERO!");

            string preHash = SharedUtils.StringCipher.ForkEncrypt(systemIdString, "ENCRYPTION_KEY_PLACEHOLDER");

            preHash = preHash.Substring(0, 20);

            Logger.log("Auto generating pwd (" + systemID.ToString() + ")");
            return preHash;
        }

        /// <summary>
        /// roundtripTime is set whenever a reply arrives, even an unsuccessful one, and is left
        /// untouched when a ping exception is caught. Any other exception is rethrown after the
        /// Ping is disposed.
        /// </summary>
        public static Boolean PingHost(string nameOrAddress, ref long roundtripTime)
        {
            bool pingable = false;
            Ping pinger = null;

            try
            {
                pinger = new Ping();
                PingReply reply = pinger.Send(nameOrAddress);
                pingable = reply.Status == IPStatus.Success;
                roundtripTime = reply.RoundtripTime;
            }
            catch (Exception ex) when (ex is PingException || ex is System.Net.Sockets.SocketException)
            {
                // Discard PingExceptions (Mono throws a SocketException for them) and return false;
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }

            return pingable;
        }

        /// <summary>
        /// Returns Unix seconds taken from the Date header of a HEAD response: 0 when the header is
        /// absent and -1 on any exception. The status code is not checked, so an error response
        /// that carries a Date still gives a time.
        /// </summary>
        public static async Task<long> GetSecureTimestampFromServer(string url)
        {
            try
            {
                //Set TLS 1.2 as default because TLS 1.0 is disabled in Windows 2022 operating systems.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var request = new HttpRequestMessage(HttpMethod.Head, url);
                var response = await client.SendAsync(request);

                if (response.Headers.Date.HasValue)
                {
                    DateTime dateTime = response.Headers.Date.Value.UtcDateTime;
                    // Convert to epoch time (seconds since January 1, 1970)
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // For example, a Date of 2 January 1970 00:00:00 UTC gives 86400; the cast
                    // drops any fractional seconds.
                    return (long)(dateTime - epoch).TotalSeconds;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
