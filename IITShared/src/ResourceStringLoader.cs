/*
 * Registers the English texts of the network-settings check with the shared translation table T,
 * each under the key that later T.getText lookups use. Keys are added in alphabetical order, and
 * each key appears once.
 */
using USharpShared;

namespace IITShared
{
    /// <summary>
    /// Texts of the network-settings check (systemSettings, frmNetworkSettings), English only.
    /// </summary>
    public class ResourceStringLoader
    {
        /// <summary>
        /// Adds only "en" entries, and should run before any window of the check looks up these
        /// keys, so that the lookups can find them.
        /// </summary>
        static public void LoadTranslations()
        {
            T.addTranslation("en", "STR_CONFIGURATION", "Configuration");
            T.addTranslation("en", "STR_CONTINUE", "Continue");
            T.addTranslation("en", "STR_DEFAULT_GATEWAY", "Default gateway");
            T.addTranslation("en", "STR_DNS", "DNS");
            T.addTranslation("en", "STR_DNS_NOT_INCLUDED", "Not on the adapter");
            T.addTranslation("en", "STR_IPADDRESSING_DYNAMIC", "Dynamic (DHCP)");
            T.addTranslation("en", "STR_IPADDRESSING_STATIC", "Static");
            T.addTranslation("en", "STR_IP_ADDRESS", "IP address");
            T.addTranslation("en", "STR_IP_ADDRESSING", "IP addressing");
            T.addTranslation("en", "STR_NETMASK", "Netmask");
            T.addTranslation("en", "STR_NETWORK_ADAPTER", "Network adapter");
            T.addTranslation("en", "STR_NETWORK_SETTINGS_INFO", "The network settings of this PC do not match the ones stored in the site configuration. Change the adapter settings, then run the checks again.");
            // The %s1 marker is stored as it is written here, inside the text.
            T.addTranslation("en", "STR_NETWORK_SETTINGS_MISMATCH", "Network settings mismatch on adapter %s1");
            T.addTranslation("en", "STR_RUN_CHECKS_AGAIN", "Run checks again");
        }
    }
}
