/*
 * Request flags that start at bit 2, so bits 0 and 1 have no member.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum SyncProgressRequestFlags
	{
		None = 0,
		
		SyncDeviceStatistics = 1 << 2,
        
        GetEventStatistics  = 1 << 3,
        UpdateEventStatistics = 1 << 4
    }
}
