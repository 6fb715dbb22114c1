/*
 * Disposable encrypted session. It encrypts or decrypts its session key, holds an IV that can be
 * generated or set, and wraps streams for encrypted reading and writing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace NorreTo.Messaging
{
	public interface IEncryptedSession : IDisposable
	{
		byte[] IV { get; set; }

		byte[] EncryptSessionKey();
		void DecryptSessionKey(byte[] encryptedSessionKey);
		
		void GenerateIV();
		
		Stream CreateStreamForRead(Stream stream);
		Stream CreateStreamForWrite(Stream stream);
	}
}
