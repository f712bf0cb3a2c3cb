/*
 * Immutable record that pairs a created message's numeric id with a URL.
 */
namespace Notification.Model
{
    public record NotificationRequestCreationResult(
        long MessageId,
        string Url
        );
}
