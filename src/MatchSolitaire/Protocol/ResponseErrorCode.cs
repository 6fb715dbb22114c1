/*
 * Response error codes. None is 0, the default, and UpdateRequired is 1.
 */
namespace MatchSolitaire.Protocol
{
	public enum ResponseErrorCode
	{
		None = 0,

        UpdateRequired,
    }
}
