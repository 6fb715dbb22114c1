using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorreTo.Library;

namespace NorreTo.Serialization.PortableBinary
{
	/// <summary>
	/// Reads what <see cref="PortableBinaryObjectWriter"/> writes (the layout is described there).
	/// </summary>
	/// <remarks>
	/// The reader looks at most one token ahead, and only inside an object or array (to tell
	/// MoveToNextMember/MoveToNextArrayValue the end has come); that token is left for
	/// ReadEndObject/ReadEndArray or the value read that follows. A value positioned by
	/// MoveToNext* and not read is skipped by the next MoveToNext* or ReadEnd*. The inspector sees
	/// the bytes as they are consumed, so a token looked at ahead is passed on when it is consumed.
	/// Malformed input throws <see cref="InvalidDataException"/>; input that ends early throws
	/// <see cref="EndOfStreamException"/>.
	/// </remarks>
	public sealed class PortableBinaryObjectReader : IObjectReader
	{
		private sealed class Scope
		{
			public bool IsObject;
			/// <summary>
			/// A member or array value is positioned and has not been read yet.
			/// </summary>
			public bool IsValuePending;
		}

		private readonly Stream _stream;
		private readonly Stack<Scope> _scopes = new Stack<Scope>();

		private bool _hasPeekedToken;
		private int _peekedToken;
		private readonly byte[] _tokenBytes = new byte[5];
		private int _tokenByteCount;

		/// <summary>
		/// Set when ReadStartObject/ReadStartArray read a null instead; the ReadEnd* that may come
		/// right after it then has nothing to read.
		/// </summary>
		private bool _isNullStructure;

		private int _memberKey;

		public PortableBinaryObjectReader(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			_stream = stream;
		}

		/// <summary>
		/// Receives every byte consumed while it is set.
		/// </summary>
		public ISerializationInspector Inspector { get; set; }

		public int MemberKey => _memberKey;

		/// <summary>
		/// Returns false (and reads the null) when the value is null.
		/// </summary>
		public bool ReadStartObject()
		{
			int token = ReadToken();
			if (token == PortableBinaryToken.StartObjectToken)
			{
				_scopes.Push(new Scope { IsObject = true });
				return true;
			}
			if (token == PortableBinaryToken.NullValueToken)
			{
				_isNullStructure = true;
				return false;
			}

			throw new InvalidDataException("An object was expected.");
		}

		public bool MoveToNextMember()
		{
			var scope = CurrentScope(isObject: true);
			SkipPendingValue(scope);

			int token = PeekToken();
			if (token == PortableBinaryToken.EndObjectToken)
			{
				return false;
			}
			if (token < 0)
			{
				throw new InvalidDataException("A member key was expected.");
			}

			ConsumePeekedToken();
			_memberKey = token;
			scope.IsValuePending = true;
			return true;
		}

		[Obsolete("Use the MoveToNextMember method.")]
		public bool ReadNextMemberKey()
		{
			return MoveToNextMember();
		}

		/// <summary>
		/// Skips any members not yet read, then reads the end of the object.
		/// </summary>
		public void ReadEndObject()
		{
			ReadEnd(isObject: true);
		}

		/// <summary>
		/// Returns false (and reads the null) when the value is null.
		/// </summary>
		public bool ReadStartArray()
		{
			int token = ReadToken();
			if (token == PortableBinaryToken.StartArrayToken)
			{
				_scopes.Push(new Scope { IsObject = false });
				return true;
			}
			if (token == PortableBinaryToken.NullValueToken)
			{
				_isNullStructure = true;
				return false;
			}

			throw new InvalidDataException("An array was expected.");
		}

		public bool MoveToNextArrayValue()
		{
			var scope = CurrentScope(isObject: false);
			SkipPendingValue(scope);

			int token = PeekToken();
			if (token == PortableBinaryToken.EndArrayToken)
			{
				return false;
			}

			scope.IsValuePending = true;
			return true;
		}

		/// <summary>
		/// Skips any values not yet read, then reads the end of the array.
		/// </summary>
		public void ReadEndArray()
		{
			ReadEnd(isObject: false);
		}

		public bool ReadValueAsBoolean()
		{
			int token = ReadToken();
			if (token == PortableBinaryToken.TrueValueToken)
			{
				return true;
			}
			if (token == PortableBinaryToken.FalseValueToken)
			{
				return false;
			}

			throw new InvalidDataException("A Boolean value was expected.");
		}

		public int ReadValueAsInt32()
		{
			long value = ReadInteger(out _);
			if (value < int.MinValue || value > int.MaxValue)
			{
				throw new InvalidDataException("The value does not fit an Int32.");
			}

			return (int)value;
		}

		public uint ReadValueAsUInt32()
		{
			long value = ReadInteger(out _);
			if (value < 0 || value > uint.MaxValue)
			{
				throw new InvalidDataException("The value does not fit a UInt32.");
			}

			return (uint)value;
		}

		public long ReadValueAsInt64()
		{
			long value = ReadInteger(out bool isAboveInt64);
			if (isAboveInt64)
			{
				throw new InvalidDataException("The value does not fit an Int64.");
			}

			return value;
		}

		public ulong ReadValueAsUInt64()
		{
			long value = ReadInteger(out bool isAboveInt64);
			if (!isAboveInt64 && value < 0)
			{
				throw new InvalidDataException("The value does not fit a UInt64.");
			}

			return unchecked((ulong)value);
		}

		/// <summary>
		/// Reads a 4-byte float, or an 8-byte double narrowed to float.
		/// </summary>
		public float ReadValueAsSingle()
		{
			var bytes = ReadPrimitive(8);
			if (bytes.Length == 4)
			{
				return BitConverter.ToSingle(ToLittleEndian(bytes), 0);
			}
			if (bytes.Length == 8)
			{
				return (float)BitConverter.ToDouble(ToLittleEndian(bytes), 0);
			}

			throw new InvalidDataException("A floating-point value was expected.");
		}

		/// <summary>
		/// Reads an 8-byte double, or a 4-byte float widened to double.
		/// </summary>
		public double ReadValueAsDouble()
		{
			var bytes = ReadPrimitive(8);
			if (bytes.Length == 8)
			{
				return BitConverter.ToDouble(ToLittleEndian(bytes), 0);
			}
			if (bytes.Length == 4)
			{
				return BitConverter.ToSingle(ToLittleEndian(bytes), 0);
			}

			throw new InvalidDataException("A floating-point value was expected.");
		}

		/// <summary>
		/// A null value reads as null. A value longer than the quota throws before anything is
		/// allocated for it.
		/// </summary>
		public byte[] ReadValueAsBytes(int byteQuota)
		{
			return ReadPrimitiveOrNull(byteQuota);
		}

		/// <summary>
		/// A null value reads as null. The quota limits the UTF-8 bytes.
		/// </summary>
		public string ReadValueAsString(int byteQuota)
		{
			var bytes = ReadPrimitiveOrNull(byteQuota);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		#region Private Methods

		private Scope CurrentScope(bool isObject)
		{
			_isNullStructure = false;
			if (_scopes.Count == 0 || _scopes.Peek().IsObject != isObject)
			{
				throw new InvalidOperationException(isObject ? "The reader is not inside an object." : "The reader is not inside an array.");
			}

			return _scopes.Peek();
		}

		private void ReadEnd(bool isObject)
		{
			if (_isNullStructure)
			{
				_isNullStructure = false;
				return;
			}

			var scope = CurrentScope(isObject);
			SkipPendingValue(scope);
			int endToken = isObject ? PortableBinaryToken.EndObjectToken : PortableBinaryToken.EndArrayToken;
			while (true)
			{
				int token = PeekToken();
				if (token == endToken)
				{
					ConsumePeekedToken();
					break;
				}
				if (isObject)
				{
					if (token < 0)
					{
						throw new InvalidDataException("A member key was expected.");
					}
					ConsumePeekedToken();
				}
				SkipValue();
			}
			_scopes.Pop();
		}

		private void SkipPendingValue(Scope scope)
		{
			if (scope.IsValuePending)
			{
				scope.IsValuePending = false;
				SkipValue();
			}
		}

		/// <summary>
		/// Reads and drops one whole value, nested objects and arrays included.
		/// </summary>
		private void SkipValue(int depth = 0)
		{
			if (depth > MaximumSkipDepth)
			{
				throw new InvalidDataException("Values are nested too deeply.");
			}

			int token = ReadRawToken();
			if (token >= 0)
			{
				SkipBytes(token);
				return;
			}

			switch (token)
			{
				case PortableBinaryToken.StartObjectToken:
					while (true)
					{
						int key = ReadRawToken();
						if (key == PortableBinaryToken.EndObjectToken)
						{
							return;
						}
						if (key < 0)
						{
							throw new InvalidDataException("A member key was expected.");
						}
						SkipValue(depth + 1);
					}
				case PortableBinaryToken.StartArrayToken:
					while (PeekToken() != PortableBinaryToken.EndArrayToken)
					{
						SkipValue(depth + 1);
					}
					ConsumePeekedToken();
					return;
				case PortableBinaryToken.NullValueToken:
				case PortableBinaryToken.TrueValueToken:
				case PortableBinaryToken.FalseValueToken:
					return;
				default:
					throw new InvalidDataException("A value was expected.");
			}
		}

		private const int MaximumSkipDepth = 256;

		/// <summary>
		/// Reads an integer primitive of up to 9 bytes. A 9-byte value (top byte 0) is an unsigned
		/// value above Int64.MaxValue, returned as its bits with isAboveInt64 set.
		/// </summary>
		private long ReadInteger(out bool isAboveInt64)
		{
			var bytes = ReadPrimitive(9);
			isAboveInt64 = false;
			if (bytes.Length == 0)
			{
				return 0;
			}
			if (bytes.Length == 9)
			{
				if (bytes[8] != 0 || (bytes[7] & 0x80) == 0)
				{
					throw new InvalidDataException("An integer value is too long.");
				}
				isAboveInt64 = true;
			}

			int length = Math.Min(bytes.Length, 8);
			// Sign-extend from the top byte.
			long value = (!isAboveInt64 && (bytes[length - 1] & 0x80) != 0) ? -1L : 0L;
			for (int i = length - 1; i >= 0; i--)
			{
				value = (value << 8) | bytes[i];
			}

			return value;
		}

		private byte[] ReadPrimitive(int byteQuota)
		{
			var bytes = ReadPrimitiveOrNull(byteQuota);
			if (bytes == null)
			{
				throw new InvalidDataException("A value was expected, not null.");
			}

			return bytes;
		}

		private byte[] ReadPrimitiveOrNull(int byteQuota)
		{
			int token = ReadToken();
			if (token == PortableBinaryToken.NullValueToken)
			{
				return null;
			}
			if (token < 0)
			{
				throw new InvalidDataException("A primitive value was expected.");
			}
			if (token > byteQuota)
			{
				throw new InvalidDataException("The value is longer than its quota.");
			}

			var bytes = new byte[token];
			int offset = 0;
			while (offset < token)
			{
				int read = _stream.Read(bytes, offset, token - offset);
				if (read <= 0)
				{
					throw new EndOfStreamException();
				}
				offset += read;
			}
			Inspector?.AddContent(bytes, 0, token);

			return bytes;
		}

		private void SkipBytes(int count)
		{
			var buffer = new byte[Math.Min(count, 4096)];
			while (count > 0)
			{
				int read = _stream.Read(buffer, 0, Math.Min(count, buffer.Length));
				if (read <= 0)
				{
					throw new EndOfStreamException();
				}
				Inspector?.AddContent(buffer, 0, read);
				count -= read;
			}
		}

		/// <summary>
		/// Consumes the token that starts the value (the one looked at ahead, if any); the value
		/// positioned in the current scope counts as read.
		/// </summary>
		private int ReadToken()
		{
			_isNullStructure = false;
			if (_scopes.Count > 0)
			{
				var scope = _scopes.Peek();
				if (scope.IsObject && !scope.IsValuePending)
				{
					throw new InvalidOperationException("Call MoveToNextMember before reading a member value.");
				}
				scope.IsValuePending = false;
			}

			return ReadRawToken();
		}

		private int ReadRawToken()
		{
			int token = PeekToken();
			ConsumePeekedToken();
			return token;
		}

		private int PeekToken()
		{
			if (!_hasPeekedToken)
			{
				_tokenByteCount = 0;
				int b = ReadTokenByte();
				// The first byte: bit 7 more bytes follow, bit 6 sign, 6 data bits; then 7 data
				// bits a byte (PackedIntEncoding), at most 5 bytes.
				while ((b & 0x80) != 0)
				{
					if (_tokenByteCount == _tokenBytes.Length)
					{
						throw new InvalidDataException("A packed integer is too long.");
					}
					b = ReadTokenByte();
				}
				using (var tokenStream = new MemoryStream(_tokenBytes, 0, _tokenByteCount, writable: false))
				{
					_peekedToken = PackedIntEncoding.ReadPackedInt(tokenStream);
				}
				_hasPeekedToken = true;
			}

			return _peekedToken;
		}

		private int ReadTokenByte()
		{
			int b = _stream.ReadByte();
			if (b < 0)
			{
				throw new EndOfStreamException();
			}
			_tokenBytes[_tokenByteCount++] = (byte)b;
			return b;
		}

		private void ConsumePeekedToken()
		{
			_hasPeekedToken = false;
			Inspector?.AddContent(_tokenBytes, 0, _tokenByteCount);
		}

		private static byte[] ToLittleEndian(byte[] bytes)
		{
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}

			return bytes;
		}

		#endregion
	}
}
