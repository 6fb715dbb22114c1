/*
 * Protocol outcome: Fail is -1 and Success is 0, the default.
 */
namespace MatchSolitaire.Protocol
{
	public enum ProtocolErrorCode
	{
		Fail = -1,
		Success = 0
	}
}
