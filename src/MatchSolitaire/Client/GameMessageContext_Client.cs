/*
 * Small result structs, each pairing an outcome with the data a client call returns: a link code,
 * promo codes and history, coin rewards, or stats with rank, level ids, top percent and histogram
 * bytes. Some structs carry an ErrorCode for the outcome and others a plain Success flag.
 */
using NorreTo.Library;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.Client
{
	struct CreateLinkCodeResult
	{
		public ErrorCode ErrorCode;
		public ulong LinkCode;
	}

	struct PromoHistoryResult
	{
		public ErrorCode ErrorCode;
		public PromoInfo[] PromoInfos;
	}

	struct CreatePromoCodeResult
	{
		public ErrorCode ErrorCode;
		public ulong PromoCode;
	}

	struct EventRewardResult
	{
		public bool Success;
		public int CoinReward;
	}

	struct GetStatsResult
	{
		public bool Success;
		public int Rank;
		public int NextLevelId;
		public int PreviousLevelId;
		public int TopPercent;
		public byte[] HistogramData;
	}

	struct InvitationRewardResult
	{
		public ErrorCode ErrorCode;
		public int CoinReward;
	}
	
	struct PromoRewardResult
	{
		public ErrorCode ErrorCode;
		public int CoinReward;
	}
	
}
