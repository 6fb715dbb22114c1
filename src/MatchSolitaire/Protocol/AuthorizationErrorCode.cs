/*
 * Authorization outcomes: NotSupported (-2) and Fail (-1) are negative, Success is 0, and the
 * specific conditions run from 1 to 4.
 */
namespace MatchSolitaire.Protocol
{
	public enum AuthorizationErrorCode
	{
		NotSupported = -2,
		Fail = -1,
		Success = 0,
		
		EmailConfirmationRequired,
		
		InvalidEmail,
		RegistrationNotFound,
		
		InvalidPin,
	}
}
