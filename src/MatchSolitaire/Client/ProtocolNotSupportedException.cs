using System;

namespace MatchSolitaire.Client
{
    /// <summary>
    /// Indicates that the request to the Web Service could not be performed because the Web Service no longer supports the current client protocol version.
    /// </summary>
    internal sealed class ProtocolNotSupportedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolNotSupportedException"/> class.
        /// </summary>
        public ProtocolNotSupportedException()
            : base("Protocol not supported.")
        {
        }
    }
}
