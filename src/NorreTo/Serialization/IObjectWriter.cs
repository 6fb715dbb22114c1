/*
 * Push writer matching the reader. Objects open and close with WriteStartObject and
 * WriteEndObject, each member's value sits between WriteStartMember and WriteEndMember, and arrays
 * sit between WriteStartArray and WriteEndArray.
 */
namespace NorreTo.Serialization
{
	public interface IObjectWriter
	{
		ISerializationInspector Inspector { get; set; }
		
		void WriteStartObject();
		void WriteStartMember(int memberKey);
		void WriteEndMember();
		void WriteEndObject();
		void WriteStartArray();
		void WriteEndArray();

		void WriteNullValue();
		void WriteValue(bool value);
		void WriteValue(int value);
		void WriteValue(uint value);
		void WriteValue(long value);
		void WriteValue(ulong value);
		void WriteValue(float value);
		void WriteValue(double value);
		void WriteValue(byte[] value);
		void WriteValue(string value);
		void Flush();
	}
}
