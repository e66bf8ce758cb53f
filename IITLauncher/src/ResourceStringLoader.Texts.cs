using USharpShared;

namespace IITLauncher
{
    /// <summary>
    /// The launcher's texts, English only.
    /// </summary>
    public partial class ResourceStringLoader
    {
        static public void LoadTranslations()
        {
            T.addTranslation("en", "STR_AUTO_DETECTED", "auto detected");
            T.addTranslation("en", "STR_CHECKING_FOR_UPDATES", "Checking for updates...");
            T.addTranslation("en", "STR_CHECK_SYSTEM_VERSION", "Check system version");
            T.addTranslation("en", "STR_CONTENT_COPIED_TO_CLIPBOARD", "The report was copied to the clipboard.");
            T.addTranslation("en", "STR_COPY_TO_CLIPBOARD", "Copy to clipboard");
            T.addTranslation("en", "STR_DEBUG_MODE_WARNING_TEXT", "The launcher runs in DEBUG mode: it offers development releases.");
            T.addTranslation("en", "STR_DEVICES", "Devices");
            T.addTranslation("en", "STR_EMPTY_VERSION_TEXT", "No version was chosen.");
            T.addTranslation("en", "STR_FIRMWARE", "Firmware");
            T.addTranslation("en", "STR_FORM_REPORT_TITLE", "NorviDor version detection result");
            T.addTranslation("en", "STR_FW_UPGRADE_SITE", "Firmware upgrade of the site");
            T.addTranslation("en", "STR_FW_UPGRADE_SITE_TO", "Upgrade the site to %s1");
            T.addTranslation("en", "STR_IP", "IP");
            T.addTranslation("en", "STR_MAC", "MAC");
            T.addTranslation("en", "STR_MANAGE_SITE", "Manage site");
            T.addTranslation("en", "STR_MANDATORY_UPDATE_TEXT", "Version %s1 of the launcher is available (installed: %s2). It must be installed now.");
            T.addTranslation("en", "STR_MANDATORY_UPDATE_TITLE", "Mandatory update");
            T.addTranslation("en", "STR_MIXED", "MIXED");
            T.addTranslation("en", "STR_MODEL", "Model");
            T.addTranslation("en", "STR_NO_INTERNET_LONG_TIME_TEXT", "The launcher has not been online for too long. Connect this PC to the internet and start it again.");
            T.addTranslation("en", "STR_NO_INTERNET_MANIFEST_FAILURE_TEXT", "The list of NorviDor releases could not be read.");
            T.addTranslation("en", "STR_NO_INTERNET_TEXT", "The update server cannot be reached. Continue offline?");
            T.addTranslation("en", "STR_NO_INTERNET_TITLE", "No internet connection");
            T.addTranslation("en", "STR_OPTIONAL_UPDATE_TEXT", "Version %s1 of the launcher is available (installed: %s2). Install it now?");
            T.addTranslation("en", "STR_OPTIONAL_UPDATE_TITLE", "Update available");
            T.addTranslation("en", "STR_OUTCOME_MIXED_SYSTEM_TITLE", "Mixed system");
            T.addTranslation("en", "STR_OUTCOME_MIXED_SYSTEM_EXTRA", "The devices run firmware of different NorviDor versions:%s1. Upgrade the site to one version.");
            T.addTranslation("en", "STR_OUTCOME_NO_DEVICE_FOUND_TITLE", "No device found");
            T.addTranslation("en", "STR_OUTCOME_NO_DEVICE_FOUND_EXTRA", "No NorviDor device answered on the chosen network adapter.");
            T.addTranslation("en", "STR_OUTCOME_OK_TITLE", "NorviDor %s1");
            T.addTranslation("en", "STR_OUTCOME_OK_EXTRA", "All devices found in the system have the correct firmware version.");
            T.addTranslation("en", "STR_OUTCOME_UNKNOWN_SYSTEM_TITLE", "Unknown system");
            T.addTranslation("en", "STR_OUTCOME_UNKNOWN_SYSTEM_EXTRA", "The firmware of the devices belongs to no known NorviDor version.");
            T.addTranslation("en", "STR_OUTCOME_UNOFFICIAL_SYSTEM_TITLE", "NorviDor %s1 (unofficial)");
            T.addTranslation("en", "STR_OUTCOME_UNOFFICIAL_SYSTEM_EXTRA", "Some devices do not run the official firmware of NorviDor %s1.");
            T.addTranslation("en", "STR_PROBLEM_DETECTED", "Problem detected");
            T.addTranslation("en", "STR_QAC_MODE_WARNING_TEXT", "The launcher runs in QAC mode: it offers releases under test.");
            T.addTranslation("en", "STR_RECONNECTION_REQUIRED", "Reconnect the PC to the site network, then go on.");
            T.addTranslation("en", "STR_RECONNECTION_REQUIRED_TITLE", "Reconnection required");
            T.addTranslation("en", "STR_RECONNECTION_REQUIRED_KO", "The network settings of this PC still do not match the site configuration.");
            T.addTranslation("en", "STR_RECONNECTION_REQUIRED_KO_TITLE", "Network settings mismatch");
            T.addTranslation("en", "STR_UNABLE_TO_FIND_EXE_TEXT", "Unable to find or install %s1.");
            T.addTranslation("en", "STR_UNKNOWN", "UNKNOWN");
            T.addTranslation("en", "STR_UPDATE_CONNECTION_FAILED_TEXT", "The update check failed.");
            T.addTranslation("en", "STR_UPDATE_CONNECTION_FAILED_TITLE", "Update check");
            T.addTranslation("en", "STR_WARNING", "Warning");
            T.addTranslation("en", "WARNING", "Warning");
            T.addTranslation("en", "STR_WELCOME", "Welcome");
            T.addTranslation("en", "STR_CHOOSE_VERSION", "Choose the NorviDor version of the site");
            T.addTranslation("en", "STR_NETWORK_ADAPTER_CHOICE", "Network adapter connected to the site");
            T.addTranslation("en", "STR_CONNECTING", "Connecting to the site and looking for devices...");
            T.addTranslation("en", "STR_DOWNLOADING", "Downloading %s1...");
            T.addTranslation("en", "STR_PASSWORD", "Password");
            T.addTranslation("en", "STR_WRONG_PASSWORD", "Wrong password.");
            T.addTranslation("en", "STR_FW_UPGRADE_INTRO", "The site will be upgraded to NorviDor %s1 (firmware %s2) by the firmware updater.");
            T.addTranslation("en", "STR_START", "Start");
        }
    }
}
