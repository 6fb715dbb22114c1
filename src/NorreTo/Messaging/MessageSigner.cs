using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
	/// <summary>
	/// HMAC-SHA256 over every byte the serializer passes to AddContent. VerifySignature compares in
	/// fixed time and throws <see cref="InvalidSignatureException"/> for a missing or wrong
	/// signature.
	/// </summary>
	internal sealed class MessageSigner : IMessageSigner
	{
		public MessageSigner(byte[] key)
		{
			_hash = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, key);
		}

		public void AddContent(byte[] bytes, int offset, int count)
		{
			_hash.AppendData(bytes, offset, count);
		}

		public byte[] Sign()
		{
			return _hash.GetHashAndReset();
		}

		public void VerifySignature(byte[] signature)
		{
			byte[] expected = _hash.GetHashAndReset();
			if (signature == null || !CryptographicOperations.FixedTimeEquals(expected, signature))
			{
				throw new InvalidSignatureException();
			}
		}

		public void Dispose()
		{
			_hash.Dispose();
		}

		private readonly IncrementalHash _hash;
	}
}
