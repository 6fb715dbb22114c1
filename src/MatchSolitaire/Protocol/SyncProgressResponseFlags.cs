/*
 * Response flags in bits 0 and 1 that mark which statistics sections are included.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum SyncProgressResponseFlags
	{
		None = 0,
		IncludesDeviceStatistics = 1,
		
		IncludesEventStatistics = 1 << 1
    }
}
