/*
 * Voice-over keys grouped by tutorial, each with an explicit number from 1 to 17. None is 0.
 */
namespace MatchSolitaire.View
{
    public enum VoiceOverKey
    {
		None = 0,
			
		Tutorial1_Goal		 = 1,
		Tutorial1_CollectFours = 2,
		Tutorial1_SelectFours = 3,
		Tutorial1_CollectNext = 4,
		Tutorial1_TwoRemaining = 5,
		Tutorial1_OneRemaining = 6,

		Tutorial2_DragTwo = 7,
		Tutorial2_MoveThreeUncoverAce = 8,
		Tutorial2_CollectAces = 9,
        Tutorial2_MoveThreeUncoverTwo = 10,
		Tutorial2_CollectMatches = 11,

        Tutorial3_DragThree = 12,
        Tutorial3_Collect = 13,
		Tutorial3_KeepCollecting = 14,
		
		Levels_Description = 15,
		
		Hint_Winnable = 16,

		/// <summary>
		/// Tutorial3_BottomRows takes 17 and is listed after Hint_Winnable, so group order and
		/// number order differ.
		/// </summary>
		Tutorial3_BottomRows = 17
    }
}
