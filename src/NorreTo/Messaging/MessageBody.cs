/*
 * Base for message bodies serialized as one object. WriteTo surrounds WriteMembers with object
 * start and end calls, and ReadFrom passes each member to ReadMember until the reader reports
 * none. Subclasses override the three hooks; the base versions do nothing.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
	public class MessageBody
	{
		public MessageBody()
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

			// Runs before the start check, so members are reset even when the input holds no
			// object.
			InitializeMembers();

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

		protected virtual void InitializeMembers()
		{
		}

		protected virtual void ReadMember(IObjectReader reader)
		{
		}
	}
}
