/*
 * Record of one pre-activation log entry: serial number, status and timestamp, all kept as
 * strings.
 */
namespace FendaTia.JSONElements
{
    public class JSONPreActivationLogEntry : JSONElement
    {

        public string SKU_SERIAL_NUMBER { get; set; }
        public string STATUS { get; set; }
        public string PREACTIVATION_TS { get; set; }

    }
}
