namespace NorreTo.Library
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Simple reader of ASN.1-encoded data.
	/// </summary>
	internal sealed class ASN1Reader
	{
		private readonly Stream _stream;

		/// <summary>
		/// Initializes a new instance of the <see cref="ASN1Reader"/> class.
		/// </summary>
		/// <param name="stream">Underlying stream.</param>
		public ASN1Reader(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			this._stream = stream;
		}

		/// <summary>
		/// Gets the current position of the reader.
		/// </summary>
		public long Position => this._stream.Position;

		/// <summary>
		/// Reads the start element.
		/// </summary>
		/// <param name="identifier">Expected type identifier.</param>
		/// <returns>End position of the element.</returns>
		public long ReadStartElement(uint identifier)
		{
			// The identifier is compared as the whole first octet, class and constructed bits
			// included, so a constructed SEQUENCE must be asked for as 0x30, not 16.
			uint actualIdentifier = this.ReadIdentifier();
			if (identifier != actualIdentifier)
			{
				throw new ArgumentException(nameof(identifier));
			}

			uint length = this.ReadLength();
			// The returned end position is Position plus length, counted from the first content
			// byte. A caller loops while Position is below it to walk the children.
			return this._stream.Position + length;
		}

		/// <summary>
		/// Reads an integer value as part of ASN.1-encoded stream.
		/// </summary>
		/// <returns>Integer value.</returns>
		public long ReadInteger()
		{
			// Identifier for integer value is 2.
			byte[] contents = this.ReadRawValue(2);

			// Perform two's complement.
			// Reference: https://msdn.microsoft.com/en-us/library/windows/desktop/bb540806.aspx
			long value = (contents[0] & 0b_0111_1111) - (contents[0] & 0b_1000_0000);

			// The first octet carries the sign and each later octet shifts the value left by 8.
			// For example, bytes FF 01 give -1 then (-1 << 8) | 1, which is -255.
			for (int i = 1; i < contents.Length; i++)
			{
				value = (value << 8) | contents[i];
			}

			return value;
		}

		/// <summary>
		/// Reads an octet string value as part of ASN.1-encoded stream.
		/// </summary>
		/// <returns>A raw data corresponding to the octet string value.</returns>
		public byte[] ReadOctetString()
		{
			// Identifier for octet string value is 4.
			return this.ReadRawValue(4);
		}

		/// <summary>
		/// Reads a UTF-8 string value as part of ASN.1-encoded stream.
		/// </summary>
		/// <returns>String.</returns>
		public string ReadUtf8String()
		{
			// Identifier for UTF-8 string value is 12.
			byte[] contents = this.ReadRawValue(12);

			// A zero-length value comes back from ReadRawValue as null, so an empty string field
			// reads as null, not "".
			if (contents == null)
			{
				return null;
			}

			return Encoding.UTF8.GetString(contents);
		}

		/// <summary>
		/// Reads a IA5 string value as part of ASN.1-encoded string.
		/// </summary>
		/// <returns>String.</returns>
		public string ReadIA5String()
		{
			// Identifier for IA5 string value is 22.
			byte[] contents = this.ReadRawValue(22);

			if (contents == null)
			{
				return null;
			}

			return Encoding.ASCII.GetString(contents);
		}

		/// <summary>
		/// Reads an OID string as part of ASN.1-encoded stream.
		/// </summary>
		/// <returns>The raw contents of the OID.</returns>
		public byte[] ReadOid()
		{
			// Identifier for OID is 6.
			return this.ReadRawValue(6);
		}

		/// <summary>
		/// Reads a bit string value that is encoded as part of ASN.1-encoded stream.
		/// </summary>
		/// <returns>The raw value.</returns>
		public byte[] ReadBitString()
		{
			// Identifier for bit string value is 3.
			if (this.ReadIdentifier() != 3)
			{
				throw new InvalidOperationException("Unexpected identifier.");
			}

			uint length = this.ReadLength();
			// A zero length returns null before the unused-bits octet is read, so nothing past the
			// header is consumed.
			if (length == 0)
			{
				return null;
			}

			int unusedBits = this._stream.ReadByte();
			if (unusedBits != 0)
			{
				throw new NotSupportedException("Unsupported bit string.");
			}

			// Length counts the unused-bits octet, so the payload is one byte shorter than the
			// encoded length.
			byte[] contents = new byte[length - 1];
			this.ReadBytes(contents);
			return contents;
		}

		/// <summary>
		/// Skips the next value.
		/// </summary>
		public void SkipValue()
		{
			// ReSharper disable once UnusedVariable
			uint identifier = this.ReadIdentifier();
			// The tag is read and dropped, so any element is skipped whatever its type.
			uint length = this.ReadLength();
			if (length == 0)
			{
				return;
			}

			this.SkipBytes(length);
		}

		/// <summary>
		/// Reads a raw value.
		/// </summary>
		/// <param name="identifier">Expected identifier.</param>
		/// <returns>A raw data.</returns>
		[SuppressMessage("ReSharper", "AssignmentIsFullyDiscarded")]
		public byte[] ReadRawValue(uint identifier)
		{
			// Identifier defines the type of the current value.
			if (this.ReadIdentifier() != identifier)
			{
				throw new InvalidOperationException("Unexpected identifier.");
			}

			// Length indicates the number of bytes for the value.
			uint contentLength = this.ReadLength();
			// Zero-length values give null, not an empty array, and callers must allow for that.
			if (contentLength == 0)
			{
				return null;
			}

			byte[] contents = new byte[contentLength];
			this.ReadBytes(contents);
			return contents;
		}

		/// <summary>
		/// Reads the identifier.
		/// </summary>
		/// <returns>Identifier value.</returns>
		private uint ReadIdentifier()
		{
			// First octet forms the type tag.
			uint tag = (uint)this._stream.ReadByte();
			// The low five bits are the tag number, and 31 marks the multi-octet form, which is
			// refused here.
			uint tagNumber = tag & 0b_0001_1111;

			// Case > 30 is not supported.
			if (tagNumber == 0b_0001_1111)
			{
				throw new NotSupportedException("Unsupported ASN.1 identifier.");
			}

			// The full octet is returned, not the masked tag number, to match ReadStartElement and
			// ReadRawValue.
			return tag;
		}

		/// <summary>
		/// Reads the length value that indicates the number of following bytes to describe the value.
		/// </summary>
		/// <returns>Length.</returns>
		private uint ReadLength()
		{
			// First byte indicates the number of bytes as the length.
			uint lengthOctets = (uint)this._stream.ReadByte();

			// 0x80 alone means indefinite length. Other values with bit 7 set give a count of
			// length octets.
			if (lengthOctets == 128)
			{
				// lengthOctets = 128 indicates indefinite length which is not yet supported.
				throw new NotSupportedException();
			}

			const byte ExtendedLength = 0b_1000_0000;
			const byte LengthMask = 0b_0111_1111;

			// If the first bit of byte is set, then that bit (7) indicates whether length is described by
			// N subsequent bytes.
			if ((lengthOctets & ExtendedLength) == ExtendedLength)
			{
				// Mask other bits.
				// ReSharper disable once ShiftExpressionRealShiftCountIsZero
				uint lengthBytes = lengthOctets & LengthMask;

				// > 4 bytes are not supported.
				if (lengthBytes > 4)
				{
					throw new NotSupportedException("Unsupported value length.");
				}

				// Read bytes to form length value.
				lengthOctets = 0;
				// Length octets are big-endian. For example, 82 01 00 means two octets giving 256.
				// Four octets are the most that fit in a uint.
				for (int i = 0; i < lengthBytes; i++)
				{
					lengthOctets = (lengthOctets * (byte.MaxValue + 1)) + (uint)this._stream.ReadByte();
				}
			}

			return lengthOctets;
		}

		/// <summary>
		/// Read specified number of bytes into the buffer.
		/// </summary>
		/// <param name="contents">Specifies the number of bytes to read.</param>
		private void ReadBytes(byte[] contents)
		{
			int remaining = contents.Length;
			int offset = 0;
			while (remaining > 0)
			{
				// Read exactly the count specified.
				int count = this._stream.Read(contents, offset, remaining);
				// Stream.Read may return fewer bytes than asked, so the loop goes on until the
				// buffer is full or the stream returns 0.
				if (count == 0)
				{
					// Premature end-of-file.
					break;
				}

				remaining -= count;
				offset += count;
			}

			if (remaining != 0)
			{
				throw new InvalidOperationException("Unexpected end of content.");
			}
		}

		/// <summary>
		/// Skips the specified number of bytes.
		/// </summary>
		/// <param name="length">Specifies the number of bytes.</param>
		private void SkipBytes(uint length)
		{
			// Seeking needs a seekable stream. SkipValue relies on this instead of reading the
			// bytes past.
			this._stream.Seek(length, SeekOrigin.Current);
		}
	}
}
