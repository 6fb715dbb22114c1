/*
 * Where a reward came from. Unspecified is 0, the default.
 */
namespace MatchSolitaire.ViewModel
{
	public enum RewardSource
	{
		Unspecified,

		Journey,
		Levels,
		Offerwall,
		TeamEvent,
		Invitation,
		Referral,
		Gift	
	}
}
