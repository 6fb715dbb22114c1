/*
 * Receives byte ranges of serialized content as they pass through.
 */
namespace NorreTo.Serialization
{
	public interface ISerializationInspector
	{
		void AddContent(byte[] bytes, int offset, int count);
	}
}
