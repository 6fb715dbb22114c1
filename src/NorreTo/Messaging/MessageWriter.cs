/*
 * Writes a header, a body and, with a signer factory, a signature object, then flushes once at the
 * end. A new signer per message is the writer's inspector for the header and body only. It is
 * detached before the signature is written, so the signature is not signed, and it is disposed
 * even on failure.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
	public sealed class MessageWriter
	{
		public MessageWriter(IObjectWriter writer, IMessageSignerFactory signerFactory = null)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			_writer = writer;
			_signerFactory = signerFactory;
		}

		public void Write(MessageHeader header, MessageBody body)
		{
			IMessageSigner signer = null;
			if (_signerFactory != null)
			{
				signer = _signerFactory.CreateInstance();
			}
			try
			{
				_writer.Inspector = signer;
				header.WriteTo(_writer);
				body.WriteTo(_writer);
				if (signer != null)
				{
					_writer.Inspector = null;
					var signature = new MessageSignature(signer);
					signature.WriteTo(_writer);
				}

				_writer.Flush();
			}
			finally
			{
				if (signer != null)
				{
					signer.Dispose();
				}
			}
		}

		private IObjectWriter _writer;
		private IMessageSignerFactory _signerFactory;
	}
}
