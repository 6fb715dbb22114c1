using System;
using NorreTo.Messaging;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.Client
{
    /// <summary>
    /// Contains credentials for performing a mutually authenticated message exchange.
    /// </summary>
    internal sealed class MessageCredentials
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageCredentials"/> class.
        /// </summary>
        /// <param name="accessToken">The client's access token used 'iff' communication is authenticated; otherwise, null.</param>
        /// <param name="signer">The signer used by both the client and server when computing a signature.</param>
        internal MessageCredentials(byte[] accessToken, IMessageSignerFactory signer)
        {
            // The signer is required in all cases, because both signed and unsigned-identity
            // exchanges use it to sign and verify messages.
            if (signer == null)
            {
                throw new ArgumentNullException("signer");
            }
            // A null token is allowed and means an unauthenticated exchange; IsAuthenticated then
            // reports false.
            if (accessToken == null)
            {
                this.Authorization = null;
            } else
            {
                this.Authorization = new Authorization(accessToken);
            }
            this.Signer = signer;
        }

        /// <summary>
        /// Gets the object containing the access token.
        /// </summary>
        internal Authorization Authorization
        {
            get;
        }

        /// <summary>
        /// Gets the signer used by both the client and server to validate message contents.
        /// </summary>
        internal IMessageSignerFactory Signer
        {
            get;
        }

        /// <summary>
        /// True if id verification is needed, and false otherwise.
        /// </summary>
        internal bool IsAuthenticated
        {
            get
            {
                // Follows only from whether an access token was supplied at construction, since
                // Authorization cannot change afterwards.
                return this.Authorization != null;
            }
        }
    }
}
