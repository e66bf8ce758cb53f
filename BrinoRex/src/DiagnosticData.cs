/*
 * Holds the diagnostic state reported for one device and turns it into display text or a device
 * descriptor. Callers fill the public fields and accumulate failure reasons through
 * addFailureReason, and getAutoTestFailureReason renders those reasons. toDeviceDescriptor copies
 * the identity, version and timestamp fields into a DeviceDescriptorExtended.
 */
#region

using System.Collections.Generic;
using IITShared;
using UPTK_Extension;
using static UPTK_Extension.UPTK_Extension_Wrapper;
using USharpShared;

#endregion

namespace BrinoRex
{
    public class DiagnosticData
    {
        //NODE STATE
        public const int DEAD = 0;
        /// <summary>
        /// Values for alive; a new instance starts as UNKNOWN.
        /// </summary>
        public const int ALIVE = 1;
        public const int UNKNOWN = 2;

        public string macAddress = "";
        public long systemId;
        public string name = "";
        public long configTimeStamp;
        public long keysTimestamp;
        public long lastSeen;
        public string devType = "";
        public string model = "";
        public string ipAddress = "";
        public string uptkVersion = "";
        public string fwVersion = "";
        /// <summary>
        /// toDeviceDescriptor counts UNKNOWN as alive, because only DEAD maps to isAlive false.
        /// </summary>
        public int alive = UNKNOWN;
        public bool autotestFailure;
        public bool deviceLocked;
        public bool usingServer;
        public bool modified;
        public bool isAligned;
        public bool isConfigured;
        public bool isInConfiguration;
        /// <summary>
        /// genericError is 0 and the following members take 1, 2 and 3.
        /// </summary>
        public enum eAutotestFailureReason
        {
            noFailure = -1,
            genericError = 0,
            invalidConfiguration,
            lowBattery,
            hardwareFailure
        }

        public eAutotestFailureReason autotestFailureReason = eAutotestFailureReason.noFailure;

        List<failureReason> mFailureReasons = new List<failureReason>();



        public DiagnosticData()
        { }

        /// <summary>
        /// Returns the deviceType as a string
        /// </summary>
        /// <returns>Device type as a string</returns>
        public string getDeviceTypeAsString()
        {
            // A devType that does not parse as an integer falls back to 0 before the lookup in
            // DiagnosticModel.UPTKDevices; a missing key yields the localized unknown text.
            int x = 0;
            int.TryParse(devType, out x);
            string deviceTypeAsString;
            if (DiagnosticModel.UPTKDevices.TryGetValue(x, out deviceTypeAsString))
                return deviceTypeAsString;
            return T.getText("STR_UNKNOWN");
        }

        /// <summary>
        /// One failure entry: a code, a description and the device it refers to, which is checked
        /// by model and may differ from the instance holding the list.
        /// </summary>
        class failureReason
        {
            public int code;
            public DiagnosticData deviceData;
            public string description = "";
            public failureReason(DiagnosticData dev, int c, string d)
            {
                this.deviceData = dev;
                this.code = c;
                this.description = d;
            }
        }

        /// <summary>
        /// Adds a failure reason for the diagnostic data
        /// </summary>
        /// <param name="d"></param>
        /// <param name="code"></param>
        /// <param name="description"></param>
        public void addFailureReason(DiagnosticData d, int code, string description)
        {
            // Entries are appended in call order and never removed, so a duplicate call renders
            // twice.
            mFailureReasons.Add(new failureReason(d, code, description));
        }
        /// <summary>
        /// Returns all autotest failure reasons as text
        /// </summary>
        /// <returns></returns>
        public string getAutoTestFailureReason()
        {
            // Builds one text block in insertion order, and an empty list yields "". Code 1 on a
            // device whose model is "1060.48" is expanded token by token; any other entry renders
            // as "[code] :description".
            string result = "";
            foreach (failureReason a in mFailureReasons)
            {
                if (a.code == 1 && a.deviceData.model == "1060.48")
                {
                    result += T.getText("STR_MISMATCHING_MODULES") + "\n";
                    try
                    {
                        // Any exception here, such as one from a null description, is swallowed,
                        // and the text appended so far is kept.
                        if (a.description.Length > 0)
                        {
                            // Tokens are split on spaces. "+X" reports an unexpected module X, and
                            // "-X" reports an expected module X not found. The four listed
                            // "-1168/1:" tokens map to their own texts with no trailing newline,
                            // and unsigned tokens are skipped. For example, "+A -B" gives the
                            // header, one line for A and one for B.
                            string[] tokens = a.description.Split(' ');
                            for (int i = 0; i < tokens.Length; i++)
                            {
                                if (tokens[i].StartsWith("+"))
                                    result += T.getText("STR_UNEXPECTED_MODULE_FOUND") + " " + tokens[i].Substring(1) + "\n";
                                else if ((tokens[i].StartsWith("-")))
                                    if (tokens[i] == "-1168/1:D")
                                        result += T.getText("STR_1168_1_ERROR_D");
                                    else if (tokens[i] == "-1168/1:R")
                                        result += T.getText("STR_1168_1_ERROR_R");
                                    else if (tokens[i] == "-1168/1:F")
                                        result += T.getText("STR_1168_1_ERROR_F");
                                    else if (tokens[i] == "-1168/1:N")
                                        result += T.getText("STR_1168_1_ERROR_N");
                                    else
                                        result += T.getText("STR_EXPECTED_MODULE_NOT_FOUND") + " " + tokens[i].Substring(1) + "\n";
                            }
                        }
                    }
                    catch { }
                }
                else
                    result += string.Format("[{0}] :{1}\n", a.code, a.description);
            }
            return result;
        }

        public DeviceDescriptorExtended toDeviceDescriptor()
        {
            // Here devType must hold an integer, since int.Parse throws otherwise. The long
            // timestamps are cast to int, which wraps values above int.MaxValue in an unchecked
            // context.
            DeviceDescriptorExtended newdev = new DeviceDescriptorExtended()
            {
                mac_addr = macAddress,
                ip_addr = ipAddress,
                name = name,
                model = model,
                version = fwVersion,
                uptk_version = uptkVersion,
                configTimestamp = (int)configTimeStamp,
                keysTimestamp = (int)keysTimestamp,
                lastChange = (int)lastSeen,
                dev_type = (McastDevType)int.Parse(devType),
                isAlive = alive != DEAD

            };
            return newdev;
        }

    }
}
