/*
 * Signer fed serialized bytes as an inspector. It then signs the content or verifies a signature.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
	public interface IMessageSigner : ISerializationInspector, IDisposable
	{
		byte[] Sign();
		void VerifySignature(byte[] signature);
	}
}
