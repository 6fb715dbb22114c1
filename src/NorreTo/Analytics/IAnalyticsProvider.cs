/*
 * Contract for sending gameplay analytics through a provider. The calls cover setup, user
 * identity, scene navigation, tutorial and level progress, virtual currency earned and spent, and
 * player actions on content. The int? arguments, such as the score, which defaults to null, and
 * the rating and redeem values, may be left empty.
 */
namespace NorreTo.Analytics
{
	internal interface IAnalyticsProvider
	{
        void Initialize();
        void Activate();
        
		void SetUserId(string userId);
		
		void NavigateTo(string sceneName);

		void StartTutorial();
		void TutorialStep(int level, int step);
		void EndTutorial();
		
		void StartLevel(LevelInfo levelInfo);
		void EndLevel(LevelInfo levelInfo, bool success, int? score = null);

		void LevelUp(int level);
		
		void EarnVirtualCurrency(string virtualCurrencyName, int amount, string sourceCategory, string sourceName);
		void SpendVirtualCurrency(string virtualCurrencyName, int amount, string itemCategory, string itemName);
		
		void RegisterPlayer(string methodName);
		void SelectContent(string contentCategory, string contentName);
		void RateContent(string contentCategory, string contentName, string ratingName, int? ratingValue);
		void RedeemItem(string itemName, int? value);
	}
}
