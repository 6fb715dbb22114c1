/*
 * Bit flags for an invitation request: get a code, claim a reward, or both.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum InvitationRequestFlags
	{
		None = 0,
		
		GetInvitationCode = 1,
		ClaimInvitationReward = 1 << 1
	}
}
