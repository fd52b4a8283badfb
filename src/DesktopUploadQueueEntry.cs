/*
 * Defines the upload workflow kinds and the pending, failed or uploaded queue statuses.
 */
namespace TelteZo.Desktop
{
    public enum DesktopUploadWorkflow
    {
        FuelReceipt = 0,
        InvoiceReceiving = 1,
        DqfDocument = 2
    }

    public enum DesktopUploadQueueStatus
    {
        Pending = 0,
        Failed = 1,
        Uploaded = 2
    }
}
