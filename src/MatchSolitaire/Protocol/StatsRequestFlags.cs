/*
 * Flags for a stats request. Histogram, bit 0, is the only option.
 */
using System;

namespace MatchSolitaire.Protocol
{
	[Flags]
	public enum StatsRequestFlags
	{
		None = 0,
		Histogram = 1
	}
}
