using System;

namespace Cymemex.Common.Infrastructure
{
    /// <summary>
    /// An error whose message is meant to be shown to the user as it is, for example a region that a
    /// module needs and the shell does not have. The original exception travels as the inner one.
    /// </summary>
    [Serializable]
    public class UserMessageException : Exception
    {
        public UserMessageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
