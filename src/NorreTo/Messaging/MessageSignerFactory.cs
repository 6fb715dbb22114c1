using System;

namespace NorreTo.Messaging
{
	/// <summary>
	/// Hands out a new <see cref="MessageSigner"/> for each message, all with the same key.
	/// </summary>
	internal sealed class MessageSignerFactory : IMessageSignerFactory
	{
		public MessageSignerFactory(byte[] key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			_key = key;
		}

		public IMessageSigner CreateInstance()
		{
			return new MessageSigner(_key);
		}

		private readonly byte[] _key;
	}
}
