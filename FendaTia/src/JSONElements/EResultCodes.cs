/*
 * Lists the result codes a server response can carry. JSONServerResponse maps the "result_code"
 * text onto these values.
 */
namespace FendaTia.JSONElements
{
    public enum EResultCodes
    {
        Success,
        UnknownDevice,
        UnknownDeviceStatus,
        AccountsAlreadyCreated,
        PermissionDenied,
        DuplicatedSiteName,
        BadSize,
        BadCharset,
        UnknownSiteId,
        UnknownDeviceId,
        UnknownDeviceUid,
        UnknownChannelId,
        UnknownChannelNumber,
        DeviceNotWorking,
        DeviceNotEnabled,
        DeviceNotReplaceable,
        DuplicatedDeviceName,
        ReachedMaximumSharings,
        UnknownUserId,
        UserNotInChannel,
        UserNotMaster,
        UserNotValid,
        TokenNotValid,
        UnknownSipAccountError,
        WarningSameEmailOnUC,
        /// <summary>
        /// InvalidResultCode is what GetResultCode returns when "result_code" is missing or its
        /// text is not a key in JSONServerResponse.ResultCodes.
        /// </summary>
        Fail,
        DeviceAlreadyAssigned,
        InvalidResultCode
    }
}
