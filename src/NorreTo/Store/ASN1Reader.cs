/*
 * Reads DER-encoded ASN.1 values from a stream in order, one tag-length-value element per call.
 * Each read consumes a one-byte identifier, checks it against the expected tag, decodes a definite
 * length, and then reads or skips the content, leaving the stream at the next element.
 * ReadStartElement consumes only a constructed element's header, so the following calls read its
 * children. Multi-byte tags and indefinite lengths throw NotSupportedException.
 */
using System;
using System.IO;
using System.Text;

namespace NorreTo.Store
{
    sealed class ASN1Reader
    {
        /// <summary>
        /// Universal tag bytes as they appear in the encoding. Sequence includes the constructed
        /// bit 0x20 on top of tag number 0x10.
        /// </summary>
        public const uint Integer = 0x02;
        public const uint BitString = 0x03;
        public const uint OctetString = 0x04;
        public const uint ObjectIdentifier = 0x06;
        public const uint Utf8String = 0x0C;
        public const uint IA5String = 0x16;
        public const uint Sequence = 0x30;

        private readonly Stream _stream;

        public ASN1Reader(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            _stream = stream;
        }

        public long Position => _stream.Position;

        /// <summary>
        /// Returns the stream position just past the element's content. A tag mismatch throws
        /// ArgumentException, unlike the other reads, which throw InvalidOperationException.
        /// </summary>
        public long ReadStartElement(uint identifier)
        {
            var readIdentifier = ReadIdentifier();
            if (identifier != readIdentifier)
                throw new ArgumentException(nameof(identifier));
            var length = ReadLength();
            return _stream.Position + length;
        }

        public long ReadInteger()
        {
            var contents = ReadRawValue(Integer);
            // Two's complement: the first byte's top bit counts as -128. For bytes FF 01, the
            // first step gives 127 - 128 = -1, then (-1 << 8) | 1 = -255.
            long result = (contents[0] & 0x7F) - (contents[0] & 0x80);
            for (int i = 1; i < contents.Length; i++)
                result = (result << 8) | contents[i];
            return result;
        }

        public byte[] ReadOctetString()
        {
            return ReadRawValue(OctetString);
        }

        public string ReadUtf8String()
        {
            var encoding = ReadRawValue(Utf8String);
            // ReadRawValue returns null for zero-length content, and that null is passed through
            // instead of an empty string.
            return encoding == null ? null : Encoding.UTF8.GetString(encoding);
        }

        public string ReadIA5String()
        {
            var encoding = ReadRawValue(IA5String);
            return encoding == null ? null : Encoding.ASCII.GetString(encoding);
        }

        /// <summary>
        /// Returns the encoded OID content bytes without decoding the arcs.
        /// </summary>
        public byte[] ReadOid() => ReadRawValue(ObjectIdentifier);

        /// <summary>
        /// Reads a bit string that has no unused bits.
        /// </summary>
        public byte[] ReadBitString()
        {
            if (ReadIdentifier() != BitString)
                throw new InvalidOperationException("Unexpected identifier.");
            var length = ReadLength();

            if (length == 0) return null;

            // The first content byte counts the unused bits in the last byte. Only 0 is accepted,
            // and that byte is dropped, so length 5 yields 4 bytes.
            if (_stream.ReadByte() != 0)
                throw new NotSupportedException("Unsupported bit string.");

            var bytes = new byte[(int)(length - 1)];
            ReadBytes(bytes);
            return bytes;
        }

        public void SkipValue()
        {
            ReadIdentifier();
            var length = ReadLength();
            if (length == 0) return;
            // SkipBytes seeks, so the stream must support seeking.
            SkipBytes(length);
        }

        public byte[] ReadRawValue(uint identifier)
        {
            if (ReadIdentifier() != identifier)
                throw new InvalidOperationException("Unexpected identifier.");
            var length = ReadLength();
            // Zero length gives null, not an empty array.
            if (length == 0) return null;

            var bytes = new byte[length];
            ReadBytes(bytes);
            return bytes;
        }

        private uint ReadIdentifier()
        {
            // ReadByte returns -1 at end of stream. Cast to uint, that value has its low five bits
            // set, so it is rejected below like a multi-byte tag.
            var identifier = (uint)_stream.ReadByte();
            // Low five bits all set mark the high-tag-number form, which spans several bytes.
            if (0x1F == (identifier & 0x1F))
                throw new NotSupportedException("Unsupported ASN.1 identifier.");
            return identifier;
        }

        /// <summary>
        /// X.690 (short, long definite) length encoding.
        /// </summary>
        /// <remarks>
        /// (not supporting 'indefinite length' since unnecessary for X.509 and CMS)
        /// </remarks>
        private uint ReadLength()
        {
            // Short form: a first byte below 0x80 is the length itself.
            uint length = (uint)_stream.ReadByte();

            if (length == 0x80)
                throw new NotSupportedException(); // unnecessary feature

            if (0x80 == (length & 0x80))
            {
                // Long form: the low seven bits say how many big-endian length bytes follow, so 82
                // 01 0F gives 0x010F = 271. At most 4 bytes are allowed, which keeps the value
                // within a uint.
                uint lenOfLen = (length & 0x7f);
                if (lenOfLen > 4) // maximum length value of bytes
                    throw new NotSupportedException("Unsupported value length.");

                length = 0;
                for (int i = 0; i < lenOfLen; i++)
                    length = (length * 256) + (uint)_stream.ReadByte();
            }
            return length;
        }

        private void ReadBytes(byte[] contents)
        {
            int length = contents.Length;
            int offset = 0;
            while (length > 0)
            {
                var numRead = _stream.Read(contents, offset, length);
                // Read may return fewer bytes than requested, so it loops. A zero return means the
                // stream ended before the content was complete.
                if (numRead == 0) break;
                length -= numRead;
                offset += numRead;
            }
            if (length != 0)
                throw new InvalidOperationException("Unexpected end of content.");
        }

        private void SkipBytes(uint length)
        {
            _stream.Seek(length, SeekOrigin.Current);
        }
    }
}
