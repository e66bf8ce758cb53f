using System;

namespace FensaRa.Uptk
{
    /// <summary>
    /// Error of the UPTK layer. eCapabilityCode holds the ids of the diagnostic capabilities the
    /// PC sets on itself to ask the devices for their configuration tables (passed to SetLocalCap
    /// as int).
    /// </summary>
    public class UPTKException : Exception
    {
        public static class eCapabilityCode
        {
            public const int CONF_DESIRED_CONFIGURATION_TABLE = 200;
            public const int CONF_ANOMALY_TABLE = 201;
            public const int CONF_AUTOTEST_TABLE = 202;
        }
    }
}
