/*
 * MediatR request carrying a NotificationRequest, answered by a Response that wraps the creation
 * result.
 */
using MediatR;

namespace Notification.Model
{
    public record NotificationRequestHandle(NotificationRequest Model)
        : IRequest<NotificationRequestHandle.Response>
    {
        public record Response(NotificationRequestCreationResult response);
        /// <summary>
        /// Constant path string kept with the request.
        /// </summary>
        public const string RouteTemplate = "/new/create";
    }
}
