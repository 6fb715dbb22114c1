/*
 * Pull reader for serialized data. An object is read with ReadStartObject, then MoveToNextMember
 * and MemberKey for each member, then ReadEndObject. Arrays follow the same pattern with
 * ReadStartArray, MoveToNextArrayValue and ReadEndArray. Byte and string reads take a byte quota.
 */
using System;

namespace NorreTo.Serialization
{
	public interface IObjectReader
	{
		ISerializationInspector Inspector { get; set; }
		int MemberKey { get; }

		bool ReadStartObject();
		bool MoveToNextMember();
		
		[Obsolete("Use the MoveToNextMember method.")]
		bool ReadNextMemberKey();
		
		void ReadEndObject();

		bool ReadStartArray();
		bool MoveToNextArrayValue();
		void ReadEndArray();
		
		bool ReadValueAsBoolean();
		int ReadValueAsInt32();
		uint ReadValueAsUInt32();
		long ReadValueAsInt64();
		ulong ReadValueAsUInt64();
		float ReadValueAsSingle();
		double ReadValueAsDouble();
		byte[] ReadValueAsBytes(int byteQuota);
		string ReadValueAsString(int byteQuota);
	}
}
