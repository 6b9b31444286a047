using System;

namespace Realms.Exceptions.Sync
{
    /// <summary>
    /// An exception thrown for errors while handling query based subscriptions
    /// </summary>
    public class SubscriptionException : Exception
    {
        /// <summary>
        /// Internal constructor, so only this library creates it; callers just catch it.
        /// </summary>
        internal SubscriptionException(string message)
        : base(message)
        {
        }
    }
}
