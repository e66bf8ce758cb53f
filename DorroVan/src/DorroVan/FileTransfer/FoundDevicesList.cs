/*
 * Declares the callback type that receives an FtpNotification for a transfer event.
 */
namespace DorroVan.FileTransfer
{
    public delegate void ServerNotificationHandler(FtpNotification transferData);
}
