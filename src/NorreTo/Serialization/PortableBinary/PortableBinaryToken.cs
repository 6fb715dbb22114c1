/*
 * Distinct negative integer markers that the portable binary format uses for object and array
 * boundaries and for null, true and false values.
 */
namespace NorreTo.Serialization.PortableBinary
{
	static class PortableBinaryToken
	{
		internal const int StartObjectToken = -60;
		internal const int EndObjectToken = -62;
		internal const int StartArrayToken = -28;
		internal const int EndArrayToken = -30;
		internal const int NullValueToken = -63;
		internal const int TrueValueToken = -53;
		internal const int FalseValueToken = -39;
	}
}
