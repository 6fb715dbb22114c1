using System;
using System.IO;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
	/// <summary>
	/// AES-256-CBC with PKCS7 padding under a session key that travels wrapped with RSA-OAEP-SHA256.
	/// The client creates a session from the server's public key (DER SubjectPublicKeyInfo), which
	/// makes a random key and IV; the server creates one from its private key and takes the key and
	/// IV from the client. The reply is encrypted with the same key and IV as the request.
	/// </summary>
	public sealed class EncryptedSession : IEncryptedSession
	{
		private EncryptedSession(RSA rsa, bool ownsRsa)
		{
			_rsa = rsa;
			_ownsRsa = ownsRsa;
			_aes = Aes.Create();
			_aes.KeySize = 256;
			_aes.Mode = CipherMode.CBC;
			_aes.Padding = PaddingMode.PKCS7;
		}

		/// <summary>
		/// Creates the client half from the server's public key, with a new random key and IV.
		/// </summary>
		public static EncryptedSession Create(byte[] publicKey)
		{
			if (publicKey == null)
			{
				throw new ArgumentNullException(nameof(publicKey));
			}

			RSA rsa = RSA.Create();
			try
			{
				rsa.ImportSubjectPublicKeyInfo(publicKey, out _);
			}
			catch
			{
				rsa.Dispose();
				throw;
			}

			var session = new EncryptedSession(rsa, true);
			session._aes.GenerateKey();
			session._aes.GenerateIV();
			return session;
		}

		/// <summary>
		/// Creates the server half; the key comes through DecryptSessionKey and the IV through the
		/// IV setter. The private key stays owned by the caller.
		/// </summary>
		public static EncryptedSession CreateWithPrivateKey(RSA privateKey)
		{
			if (privateKey == null)
			{
				throw new ArgumentNullException(nameof(privateKey));
			}

			return new EncryptedSession(privateKey, false);
		}

		public byte[] IV
		{
			get { return _aes.IV; }
			set { _aes.IV = value; }
		}

		public byte[] EncryptSessionKey()
		{
			return _rsa.Encrypt(_aes.Key, RSAEncryptionPadding.OaepSHA256);
		}

		public void DecryptSessionKey(byte[] encryptedSessionKey)
		{
			if (encryptedSessionKey == null)
			{
				throw new ArgumentNullException(nameof(encryptedSessionKey));
			}

			_aes.Key = _rsa.Decrypt(encryptedSessionKey, RSAEncryptionPadding.OaepSHA256);
		}

		public void GenerateIV()
		{
			_aes.GenerateIV();
		}

		public Stream CreateStreamForRead(Stream stream)
		{
			return new CryptoStream(stream, _aes.CreateDecryptor(), CryptoStreamMode.Read);
		}

		/// <summary>
		/// The final block is written when the returned stream is disposed.
		/// </summary>
		public Stream CreateStreamForWrite(Stream stream)
		{
			return new CryptoStream(stream, _aes.CreateEncryptor(), CryptoStreamMode.Write);
		}

		public void Dispose()
		{
			_aes.Dispose();
			if (_ownsRsa)
			{
				_rsa.Dispose();
			}
		}

		private readonly Aes _aes;
		private readonly RSA _rsa;
		private readonly bool _ownsRsa;
	}
}
