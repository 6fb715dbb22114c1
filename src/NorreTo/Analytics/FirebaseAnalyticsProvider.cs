/*
 * Maps each analytics call onto a Firebase Analytics event. A FirebaseAnalyticsEvent collects a
 * name and typed parameters in an Android Bundle through chained SetParameter calls, and LogEvent
 * hands the name and bundle to the FirebaseAnalytics instance. Initialize fetches that instance
 * for the game's activity and turns collection on. SetUserId and LogEvent call the instance with
 * no null check, so Initialize has to run before them. Activate does nothing. Standard Firebase
 * event and parameter names are used where they exist, and custom names such as tutorial_step,
 * rate_content and redeem_item are used elsewhere.
 */
namespace NorreTo.Analytics
{
	using System;
	using Android.Content;
	using Firebase.Analytics;
	using Library;
	using Microsoft.Xna.Framework;
	using Trace = Diagnostics.Trace;

	internal class FirebaseAnalyticsProvider : IAnalyticsProvider
	{
		/// <summary>
		/// Set only by Initialize; null until then.
		/// </summary>
		private FirebaseAnalytics _instance;

		internal FirebaseAnalyticsProvider()
		{
		}

		public void Activate()
		{
		}

		public void NavigateTo(string screenName)
		{
			// The screen name is written as both the screen class and the screen name.
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.ScreenView)
				.SetParameter(FirebaseAnalytics.Param.ScreenClass, screenName)
				.SetParameter(FirebaseAnalytics.Param.ScreenName, screenName);
			LogEvent(e);
		}

		public void StartTutorial()
		{
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.TutorialBegin);
			LogEvent(e);
		}

		/// <summary>
		/// Records the tutorial step.
		/// </summary>
		public void TutorialStep(int level, int step)
		{
			// Level and step are ints, so they bind to the long overload of SetParameter.
			var e = new FirebaseAnalyticsEvent("tutorial_step")
				.SetParameter(FirebaseAnalytics.Param.Level, level)
				.SetParameter("step", step);
			LogEvent(e);
		}

		/// <summary>
		/// Complete tutorial level.
		/// </summary>
		public void EndTutorial()
		{
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.TutorialComplete);
			LogEvent(e);
		}

		public void StartLevel(LevelInfo levelInfo)
		{
			// Name parts are joined with colons, so parts "world" and "3" give level_name
			// "world:3"; rating is added only when it is set.
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.LevelStart)
				.SetParameter("level_name", string.Join(':', levelInfo.NameParts));

			if (levelInfo.Rating.HasValue)
			{
				e.SetParameter("rating", levelInfo.Rating.Value);
			}

			LogEvent(e);
		}

		public void EndLevel(LevelInfo levelInfo, bool success, int? score = null)
		{
			// Success is sent as 1 or 0 because the event builder has no boolean overload; the
			// score argument is not sent by this provider.
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.LevelEnd)
				.SetParameter("level_name", string.Join(':', levelInfo.NameParts))
				.SetParameter("success", success ? 1 : 0);

			if (levelInfo.Rating.HasValue)
			{
				e.SetParameter("rating", levelInfo.Rating.Value);
			}

			LogEvent(e);
		}

		public void LevelUp(int level)
		{
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.LevelUp)
				.SetParameter(FirebaseAnalytics.Param.Level, level);
			LogEvent(e);
		}

		/// <summary>
		/// Records the earnings of virtual currency.
		/// </summary>
		public void EarnVirtualCurrency(string virtualCurrencyName, int amount, string sourceCategory, string sourceName)
		{
			// Amount goes under the standard Value parameter, with source category and source name
			// as custom keys; a null string argument makes SetParameter throw
			// ArgumentNullException.
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.EarnVirtualCurrency)
				.SetParameter(FirebaseAnalytics.Param.VirtualCurrencyName, virtualCurrencyName)
				.SetParameter(FirebaseAnalytics.Param.Value, amount)
				.SetParameter("source_category", sourceCategory)
				.SetParameter("source_name", sourceName);
			LogEvent(e);
		}

		/// <summary>
		/// Records the spending of virtual currency.
		/// </summary>
		public void SpendVirtualCurrency(string virtualCurrencyName, int amount, string itemCategory, string itemName)
		{
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.SpendVirtualCurrency)
				.SetParameter(FirebaseAnalytics.Param.VirtualCurrencyName, virtualCurrencyName)
				.SetParameter(FirebaseAnalytics.Param.Value, amount)
				.SetParameter(FirebaseAnalytics.Param.ItemCategory, itemCategory)
				.SetParameter(FirebaseAnalytics.Param.ItemName, itemName);
			LogEvent(e);
		}

		/// <summary>
		/// Records new player registration event.
		/// </summary>
		public void RegisterPlayer(string methodName)
		{
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.SignUp)
				.SetParameter(FirebaseAnalytics.Param.Method, methodName);
			LogEvent(e);
		}

		public void SelectContent(string contentCategory, string contentName)
		{
			// contentCategory is sent as the standard content type and contentName as the item id.
			var e = new FirebaseAnalyticsEvent(FirebaseAnalytics.Event.SelectContent)
				.SetParameter(FirebaseAnalytics.Param.ContentType, contentCategory)
				.SetParameter(FirebaseAnalytics.Param.ItemId, contentName);
			LogEvent(e);
		}

		public void RateContent(string contentCategory, string contentName, string ratingName, int? ratingValue)
		{
			var e = new FirebaseAnalyticsEvent("rate_content")
				.SetParameter(FirebaseAnalytics.Param.ContentType, contentCategory)
				.SetParameter(FirebaseAnalytics.Param.ItemId, contentName);
			// ratingName and ratingValue are each added only when present.
			if (ratingName != null)
			{
				e.SetParameter("rating_name", ratingName);
			}

			if (ratingValue.HasValue)
			{
				e.SetParameter(FirebaseAnalytics.Param.Value, ratingValue.Value);
			}

			LogEvent(e);
		}

		public virtual void RedeemItem(string itemName, int? value = null)
		{
			// Without a value, only the item id is sent; a null itemName throws
			// ArgumentNullException.
			var e = new FirebaseAnalyticsEvent("redeem_item")
					.SetParameter(FirebaseAnalytics.Param.ItemId, itemName);
			if (value.HasValue)
			{
				e.SetParameter(FirebaseAnalytics.Param.Value, value.Value);
			}

			LogEvent(e);
		}

		private Android.App.Activity Context => Game.Activity;

		public void Initialize()
		{
			_instance = FirebaseAnalytics.GetInstance(Context);
			_instance?.SetAnalyticsCollectionEnabled(true);
		}

		public void SetUserId(string userId)
		{
			_instance.SetUserId(userId);
		}

		protected void LogEvent(FirebaseAnalyticsEvent e)
		{
			_instance.LogEvent(e.Name, e.Bundle);
		}
	}

	/// <summary>
	/// Builds one event: Name is fixed at construction, and each SetParameter writes into the
	/// Bundle and returns the same instance for chaining. A repeated parameter name overwrites the
	/// earlier value.
	/// </summary>
	internal sealed class FirebaseAnalyticsEvent
	{
		public FirebaseAnalyticsEvent(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			Name = name;
			Bundle = new Android.OS.Bundle();
		}

		internal string Name { get; }

		internal Android.OS.Bundle Bundle { get; }

		public FirebaseAnalyticsEvent SetParameter(string name, string value)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			// Null values are rejected only here, because the string overload is the only one that
			// can receive null; the numeric overloads check just the name.
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			Bundle.PutString(name, value);
			return this;
		}

		public FirebaseAnalyticsEvent SetParameter(string name, long value)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			Bundle.PutLong(name, value);
			return this;
		}

		public FirebaseAnalyticsEvent SetParameter(string name, double value)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			Bundle.PutDouble(name, value);
			return this;
		}
	}
}
