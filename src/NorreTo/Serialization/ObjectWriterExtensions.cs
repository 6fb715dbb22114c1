using System;

namespace NorreTo.Serialization
{
	/// <summary>
	/// Writes one object member: its key, its value, its end.
	/// </summary>
	public static class ObjectWriterExtensions
	{
		public static void WriteMember(this IObjectWriter writer, int memberKey, bool value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		public static void WriteMember(this IObjectWriter writer, int memberKey, int value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		public static void WriteMember(this IObjectWriter writer, int memberKey, uint value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		public static void WriteMember(this IObjectWriter writer, int memberKey, long value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		public static void WriteMember(this IObjectWriter writer, int memberKey, ulong value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		public static void WriteMember(this IObjectWriter writer, int memberKey, float value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		public static void WriteMember(this IObjectWriter writer, int memberKey, double value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		/// <summary>
		/// A null array is written as the null value.
		/// </summary>
		public static void WriteMember(this IObjectWriter writer, int memberKey, byte[] value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		/// <summary>
		/// A null string is written as the null value.
		/// </summary>
		public static void WriteMember(this IObjectWriter writer, int memberKey, string value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value);
			writer.WriteEndMember();
		}

		/// <summary>
		/// A Guid is written as the 16 bytes of <see cref="Guid.ToByteArray()"/>.
		/// </summary>
		public static void WriteMember(this IObjectWriter writer, int memberKey, Guid value)
		{
			writer.WriteStartMember(memberKey);
			writer.WriteValue(value.ToByteArray());
			writer.WriteEndMember();
		}

		/// <summary>
		/// A DateTime is written as its UTC ticks (a local time is converted first; an unspecified
		/// one is taken as UTC), and reads back with DateTimeKind.Utc.
		/// </summary>
		public static void WriteMember(this IObjectWriter writer, int memberKey, DateTime value)
		{
			if (value.Kind == DateTimeKind.Local)
			{
				value = value.ToUniversalTime();
			}

			writer.WriteStartMember(memberKey);
			writer.WriteValue(value.Ticks);
			writer.WriteEndMember();
		}
	}

	/// <summary>
	/// Reads the values that <see cref="ObjectWriterExtensions"/> writes beyond the primitives.
	/// </summary>
	public static class ObjectReaderExtensions
	{
		private const int GuidLength = 16;

		/// <summary>
		/// Reads the 16 bytes of a Guid; a null value reads as <see cref="Guid.Empty"/>.
		/// </summary>
		public static Guid ReadValueAsGuid(this IObjectReader reader)
		{
			var bytes = reader.ReadValueAsBytes(GuidLength);
			if (bytes == null)
			{
				return Guid.Empty;
			}
			if (bytes.Length != GuidLength)
			{
				throw new System.IO.InvalidDataException("A Guid value must be 16 bytes.");
			}

			return new Guid(bytes);
		}

		/// <summary>
		/// Reads UTC ticks as a DateTime of kind Utc.
		/// </summary>
		public static DateTime ReadValueAsDateTime(this IObjectReader reader)
		{
			long ticks = reader.ReadValueAsInt64();
			if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
			{
				throw new System.IO.InvalidDataException("A DateTime value is out of range.");
			}

			return new DateTime(ticks, DateTimeKind.Utc);
		}
	}
}
