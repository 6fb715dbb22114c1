/*
 * Base for message headers serialized as one object, whose members subclasses write in
 * WriteMembers and read one at a time in ReadMember. Reading has no reset hook, so fields keep
 * their earlier values unless an incoming member overwrites them.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
	public class MessageHeader
	{
		public MessageHeader()
		{
		}

		public void WriteTo(IObjectWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			writer.WriteStartObject();
			WriteMembers(writer);
			writer.WriteEndObject();
		}

		public void ReadFrom(IObjectReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			if (reader.ReadStartObject())
			{
				while (reader.MoveToNextMember())
				{
					ReadMember(reader);
				}
				reader.ReadEndObject();
			}
		}

		protected virtual void WriteMembers(IObjectWriter writer)
		{
		}

		protected virtual void ReadMember(IObjectReader reader)
		{
		}
	}
}
