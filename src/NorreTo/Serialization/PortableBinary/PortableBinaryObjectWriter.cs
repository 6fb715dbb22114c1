using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorreTo.Library;

namespace NorreTo.Serialization.PortableBinary
{
	/// <summary>
	/// Writes objects, arrays and values in the PortableBinary format. Structure and null/true/false
	/// are the negative packed-int tokens of <see cref="PortableBinaryToken"/>; a member is its
	/// packed key followed by its value; every other value is a non-negative packed length n
	/// followed by n bytes:
	/// integers as minimal little-endian two's complement (0 has length 0; an unsigned value with
	/// its top bit set gets an extra 0x00), float/double as little-endian IEEE-754 (4/8 bytes),
	/// strings as UTF-8, byte arrays as they are. A null string or byte array is the null token.
	/// </summary>
	/// <remarks>
	/// The writer is write-through: every token reaches the stream (and the inspector) as it is
	/// written, so callers may take the stream's bytes without calling <see cref="Flush"/>.
	/// </remarks>
	public sealed class PortableBinaryObjectWriter : IObjectWriter
	{
		private enum Scope
		{
			Object,
			Member,
			Array
		}

		private readonly Stream _stream;
		private readonly MemoryStream _buffer = new MemoryStream(16);
		private readonly Stack<Scope> _scopes = new Stack<Scope>();

		public PortableBinaryObjectWriter(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			_stream = stream;
		}

		/// <summary>
		/// Receives every byte written while it is set.
		/// </summary>
		public ISerializationInspector Inspector { get; set; }

		public void WriteStartObject()
		{
			BeginValue();
			WriteToken(PortableBinaryToken.StartObjectToken);
			_scopes.Push(Scope.Object);
		}

		public void WriteStartMember(int memberKey)
		{
			if (_scopes.Count == 0 || _scopes.Peek() != Scope.Object)
			{
				throw new InvalidOperationException("A member can only start directly inside an object.");
			}
			// Keys share the packed-int space with the negative tokens.
			if (memberKey < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(memberKey));
			}

			PackedIntEncoding.WritePackedInt(_buffer, memberKey);
			Commit();
			_scopes.Push(Scope.Member);
		}

		public void WriteEndMember()
		{
			if (_scopes.Count == 0 || _scopes.Peek() != Scope.Member)
			{
				throw new InvalidOperationException("No member to end.");
			}

			_scopes.Pop();
		}

		public void WriteEndObject()
		{
			if (_scopes.Count == 0 || _scopes.Peek() != Scope.Object)
			{
				throw new InvalidOperationException("No object to end.");
			}

			_scopes.Pop();
			WriteToken(PortableBinaryToken.EndObjectToken);
		}

		public void WriteStartArray()
		{
			BeginValue();
			WriteToken(PortableBinaryToken.StartArrayToken);
			_scopes.Push(Scope.Array);
		}

		public void WriteEndArray()
		{
			if (_scopes.Count == 0 || _scopes.Peek() != Scope.Array)
			{
				throw new InvalidOperationException("No array to end.");
			}

			_scopes.Pop();
			WriteToken(PortableBinaryToken.EndArrayToken);
		}

		public void WriteNullValue()
		{
			BeginValue();
			WriteToken(PortableBinaryToken.NullValueToken);
		}

		public void WriteValue(bool value)
		{
			BeginValue();
			WriteToken(value ? PortableBinaryToken.TrueValueToken : PortableBinaryToken.FalseValueToken);
		}

		public void WriteValue(int value)
		{
			WriteValue((long)value);
		}

		public void WriteValue(uint value)
		{
			WriteValue((long)value);
		}

		public void WriteValue(long value)
		{
			BeginValue();
			// Minimal two's complement: drop high bytes that only repeat the sign of the byte
			// below them. 0 -> no bytes, 127 -> 7F, 128 -> 80 00, -1 -> FF, -129 -> 7F FF.
			var bytes = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				bytes[i] = (byte)(value >> (8 * i));
			}
			int length = 8;
			while (length > 0)
			{
				byte top = bytes[length - 1];
				bool belowIsNegative = length > 1 ? (bytes[length - 2] & 0x80) != 0 : false;
				if ((top == 0x00 && !belowIsNegative) || (top == 0xFF && belowIsNegative && length > 1))
				{
					length--;
				}
				else
				{
					break;
				}
			}
			WritePrimitive(bytes, length);
		}

		public void WriteValue(ulong value)
		{
			if (value <= long.MaxValue)
			{
				WriteValue((long)value);
				return;
			}

			BeginValue();
			// The top bit is set: a 0x00 above it keeps the value positive.
			var bytes = new byte[9];
			for (int i = 0; i < 8; i++)
			{
				bytes[i] = (byte)(value >> (8 * i));
			}
			WritePrimitive(bytes, 9);
		}

		public void WriteValue(float value)
		{
			BeginValue();
			var bytes = BitConverter.GetBytes(value);
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			WritePrimitive(bytes, bytes.Length);
		}

		public void WriteValue(double value)
		{
			BeginValue();
			var bytes = BitConverter.GetBytes(value);
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			WritePrimitive(bytes, bytes.Length);
		}

		public void WriteValue(byte[] value)
		{
			BeginValue();
			if (value == null)
			{
				WriteToken(PortableBinaryToken.NullValueToken);
			}
			else
			{
				WritePrimitive(value, value.Length);
			}
		}

		public void WriteValue(string value)
		{
			BeginValue();
			if (value == null)
			{
				WriteToken(PortableBinaryToken.NullValueToken);
			}
			else
			{
				var bytes = Encoding.UTF8.GetBytes(value);
				WritePrimitive(bytes, bytes.Length);
			}
		}

		public void Flush()
		{
			_stream.Flush();
		}

		#region WriteMember

		// Files that import only this namespace call WriteMember on the writer itself; these
		// forward to the IObjectWriter extensions.

		public void WriteMember(int memberKey, bool value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, int value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, uint value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, long value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, ulong value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, float value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, double value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, byte[] value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, string value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, Guid value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);
		public void WriteMember(int memberKey, DateTime value) => ObjectWriterExtensions.WriteMember(this, memberKey, value);

		#endregion

		/// <summary>
		/// A value may stand at the top level (several in a row), as an array item, or as the one
		/// value of a started member.
		/// </summary>
		private void BeginValue()
		{
			if (_scopes.Count > 0 && _scopes.Peek() == Scope.Object)
			{
				throw new InvalidOperationException("A value inside an object needs WriteStartMember first.");
			}
		}

		private void WriteToken(int token)
		{
			PackedIntEncoding.WritePackedInt(_buffer, token);
			Commit();
		}

		private void WritePrimitive(byte[] bytes, int length)
		{
			PackedIntEncoding.WritePackedInt(_buffer, length);
			_buffer.Write(bytes, 0, length);
			Commit();
		}

		private void Commit()
		{
			var bytes = _buffer.GetBuffer();
			int count = (int)_buffer.Length;
			_stream.Write(bytes, 0, count);
			Inspector?.AddContent(bytes, 0, count);
			_buffer.SetLength(0);
		}
	}
}
