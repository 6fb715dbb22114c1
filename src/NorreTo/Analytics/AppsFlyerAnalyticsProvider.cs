/*
 * Forwards a few analytics calls to the AppsFlyer SDK on the game's Android activity. Tutorial
 * completion, successful level ends and player registration each log one event with a string-keyed
 * map of Java-boxed values. Every other analytics call is accepted and does nothing. Initialize
 * passes the stored developer key both to SDK setup and to SDK start.
 */
namespace NorreTo.Analytics
{
	using System.Collections.Generic;
	using Android.App;
	using Android.Content;
	using Com.Appsflyer;
	using Microsoft.Xna.Framework;
	using AppsFlyerLib = Com.Appsflyer.AppsFlyerLib;

	/// <summary>
	/// Provides analytics using AppsFlyer SDK on Android.
	/// </summary>
	internal sealed class AppsFlyerAnalyticsProvider : IAnalyticsProvider
	{
		private readonly string _developerKey;

		/// <summary>
		/// Initializes a new instance of the <see cref="AppsFlyerAnalyticsProvider"/> class.
		/// </summary>
		/// <param name="developerKey">The developer key.</param>
		public AppsFlyerAnalyticsProvider(string developerKey)
		{
			this._developerKey = developerKey;
		}

		private Activity Context => Game.Activity;

		public void Initialize()
		{
			// Init receives the key with a null listener, and then Start is called with the same
			// key.
			AppsFlyerLib.Instance.Init(this._developerKey, null, Context);
			AppsFlyerLib.Instance.Start(Context, this._developerKey);
		}

		public void Activate()
		{
		}

		public void SetUserId(string userId)
		{
		}

		public void NavigateTo(string screenName)
		{
		}

		public void StartTutorial()
		{
		}

		public void TutorialStep(int level, int step)
		{
		}

		/// <summary>
		/// Complete tutorial level.
		/// </summary>
		public void EndTutorial()
		{
			// The values are fixed: the event always reports success, tutorial id 0 and content
			// "Tutorial". Each value is cast to Java.Lang.Object because the map passed to
			// LogEvent holds Java objects.
			var values = new Dictionary<string, Java.Lang.Object>
			{
				{ "af_success", (Java.Lang.Object)true },
				{ "af_tutorial_id", (Java.Lang.Object)0 },
				{ "af_content", (Java.Lang.Object)"Tutorial" }
			};
			AppsFlyerLib.Instance.LogEvent(Context, "af_tutorial_completion", values);
		}

		public void StartLevel(LevelInfo levelInfo)
		{
		}

		public void EndLevel(LevelInfo levelInfo, bool success, int? score = null)
		{
			// Failed levels log nothing; only successful ones produce af_level_achieved.
			if (!success)
			{
				return;
			}

			if (score.HasValue)
			{
				// Name parts are joined with underscores, so parts "world" and "3" give af_level
				// "world_3"; the score is added only when present.
				var values = new Dictionary<string, Java.Lang.Object>
				{
					{ "af_level", (Java.Lang.Object)string.Join('_', levelInfo.NameParts) },
					{ "af_score", (Java.Lang.Object)score.Value }
				};
				AppsFlyerLib.Instance.LogEvent(Context, "af_level_achieved", values);
			}
			else
			{
				var values = new Dictionary<string, Java.Lang.Object>
				{
					{ "af_level", (Java.Lang.Object)string.Join('_', levelInfo.NameParts) }
				};
				AppsFlyerLib.Instance.LogEvent(Context, "af_level_achieved", values);
			}
		}

		public void LevelUp(int level)
		{
		}

		public void EarnVirtualCurrency(string virtualCurrencyName, int amount, string sourceCategory, string sourceName)
		{
		}

		public void SpendVirtualCurrency(string virtualCurrencyName, int amount, string itemCategory, string itemName)
		{
		}

		public void RegisterPlayer(string methodName)
		{
			var values = new Dictionary<string, Java.Lang.Object>
			{
				{ "af_registration_method", (Java.Lang.Object)methodName }
			};
			AppsFlyerLib.Instance.LogEvent(Context, "af_complete_registration", values);
		}

		public void SelectContent(string contentCategory, string contentName)
		{
		}

		public void RateContent(string contentCategory, string contentName, string ratingName, int? ratingValue)
		{
		}

		public void RedeemItem(string itemName, int? value)
		{
		}
	}
}
