namespace Notification.Model
{
    /// <summary>
    /// Body of a notification creation request, carried by NotificationRequestHandle.
    /// </summary>
    public record NotificationRequest;
}
