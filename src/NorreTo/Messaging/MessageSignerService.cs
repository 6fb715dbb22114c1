using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
	/// <summary>
	/// Builds the signer factories of a message exchange. Messages are signed with HMAC-SHA256;
	/// the key is the app secret alone, or, with a proof key, HMAC-SHA256 of the proof key under
	/// the app secret. Client and server use the same service, so both sides derive the same key.
	/// </summary>
	public sealed class MessageSignerService : IMessageSignerService
	{
		public static IMessageSignerService Default { get; } = new MessageSignerService();

		public IMessageSignerFactory Create(byte[] appSecret)
		{
			if (appSecret == null)
			{
				throw new ArgumentNullException(nameof(appSecret));
			}

			return new MessageSignerFactory((byte[])appSecret.Clone());
		}

		public IMessageSignerFactory Create(byte[] appSecret, byte[] proofKey)
		{
			if (appSecret == null)
			{
				throw new ArgumentNullException(nameof(appSecret));
			}
			if (proofKey == null)
			{
				throw new ArgumentNullException(nameof(proofKey));
			}

			return new MessageSignerFactory(HMACSHA256.HashData(appSecret, proofKey));
		}
	}
}
