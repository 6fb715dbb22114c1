/*
 * Bit flags for an event request, combinable to enter, claim a reward or join a team.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum EventRequestFlags
	{
		None = 0,
		
		EnterEvent = 1,
		ClaimReward = 1 << 1,

        JoinTeam = 1 << 2
    }

}
