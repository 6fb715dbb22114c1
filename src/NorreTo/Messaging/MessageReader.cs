/*
 * Reads a header and a body, and with a signer factory also verifies the signature object that
 * follows them. A new signer per message is the reader's inspector only while the header and body
 * are read, so the signature's own bytes are not fed to it, and the signer is disposed even when
 * reading throws.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
	public sealed class MessageReader
	{
		public MessageReader(IObjectReader reader, IMessageSignerFactory signerFactory = null)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			_reader = reader;
			_signerFactory = signerFactory;
		}

		public void Read(MessageHeader header, MessageBody body)
		{
			IMessageSigner signer = null;
			if (_signerFactory != null)
			{
				signer = _signerFactory.CreateInstance();
			}
			try
			{
				_reader.Inspector = signer;
				header.ReadFrom(_reader);
				body.ReadFrom(_reader);
				if (signer != null)
				{
					_reader.Inspector = null;
					var signature = new MessageSignature(signer);
					signature.VerifyFrom(_reader);
				}
			}
			finally
			{
				if (signer != null)
				{
					signer.Dispose();
				}
			}
		}

		private IObjectReader _reader;
		private IMessageSignerFactory _signerFactory;
	}
}
