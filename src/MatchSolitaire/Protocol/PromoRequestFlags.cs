/*
 * Bit flags for promo requests, one bit each for four actions.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum PromoRequestFlags
	{
		None = 0,

		GetPromoCode = 1,
		ActivatePromoCode = 1 << 1,
		ClaimPromoReward = 1 << 2,
        GetPromoHistory = 1 << 3
    }
}
