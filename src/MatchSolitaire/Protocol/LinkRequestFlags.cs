/*
 * Bit flags for device linking requests: nonce, link code and link device.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum LinkRequestFlags
	{
		None = 0,

		GetNonce = 1,
		CreateLinkCode = 1 << 1,
		LinkDevice = 1 << 2
	}
}
