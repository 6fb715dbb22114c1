/*
 * Writes and checks the signature object that follows a signed message. WriteTo calls Sign when
 * invoked, after the header and body have passed through the signer. VerifyFrom keeps the last
 * member with the signature key, read with 65536 as its length argument, and passes null to
 * VerifySignature when no such member is found.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
	// Signature message is: { 1: byte[] }
	internal sealed class MessageSignature
	{
		public MessageSignature(IMessageSigner signer)
		{
			if (signer == null)
			{
				throw new ArgumentNullException(nameof(signer));
			}

			_signer = signer;
		}

		public void WriteTo(IObjectWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			byte[] signature = _signer.Sign();

			writer.WriteStartObject();
			writer.WriteMember(SignatureMemberKey, signature);
			writer.WriteEndObject();
		}

		public void VerifyFrom(IObjectReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			byte[] signature = null;
			if (reader.ReadStartObject())
			{
				while (reader.MoveToNextMember())
				{
					if (reader.MemberKey == SignatureMemberKey)
					{
						signature = reader.ReadValueAsBytes(MaximumSignatureLength);
					}
				}
			}

			_signer.VerifySignature(signature);
		}

		private const int SignatureMemberKey = 1;
		private const int MaximumSignatureLength = 65536;

		private IMessageSigner _signer;
	}
}
