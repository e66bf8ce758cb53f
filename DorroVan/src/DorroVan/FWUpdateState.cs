/*
 * Enumerations for polling mode and for firmware update state and substate, plus a callback
 * interface for capability changes keyed by local MAC.
 */
namespace DorroVan
{
    public enum ePollingMode
    {
        OFF,
        PROTECTED,
        FULL,
    }
}

namespace DorroVan.Fup
{
    /// <summary>
    /// UpgradeStateStringConverter maps every member here to text, so a new member needs a case
    /// there or it shows as empty. Members take implicit values from 0, so reordering them changes
    /// their numbers.
    /// </summary>
    public enum FWUpdateState
    {
        IDLE,
        SRV_MONITOR,
        SAFE_DOWNLOAD,
        SMART_UPDATE,
        APPLY_FLEX_OPT,
        WARNING,
        CLEAR_WARNING
    }

    /// <summary>
    /// Only UPDATING and R_UPDATING switch DevSubstateColorConverter to its update color, and IDLE
    /// is what that converter's ConvertBack returns.
    /// </summary>
    public enum FWUpdateSubstate
    {
        IDLE,
        DOWNLOAD_ERROR,
        DEVICE_ERROR,
        COMMAND_ERROR,
        ILLEGAL_COMMAND,
        DOWNLOAD_DELAYED,
        S_DOWNLOAD_RETRY,
        S_DOWNLOAD_SET,
        S_DOWNLOAD_READY,
        S_UPDATE_SETTING,
        S_DOWNLOADING,
        DOWNLOAD_RETRY,
        DOWNLOAD_SET,
        DOWNLOADING,
        DOWNLOAD_COMPLETED,
        CANCEL_RETRY,
        CANCEL_SET,
        CANCEL_CONFIRMED,
        REBOOT_SET,
        REBOOTING,
        UPDATE_SETTING,
        UPDATING,
        UPDATE_COMPLETED,
        FLEXOPTIONS_SETTING,
        FLEXOPTIONS_COMPLETED,
        R_IDLE,
        R_DEAD,
        R_DOWNLOADING,
        R_ERROR,
        R_UPDATING
    }

    public interface IFupCapabilityHandler
    {
        void FupCapStart    (string localMac);
        void FupCapActive   (string localMac);
        void FupCapPassive  (string localMac);
        void FupCapInactive (string localMac);
        void FupCapStop     (string localMac);
    }
}
