namespace NorreTo.Analytics
{
	using System;
	using Diagnostics;
	using Library;
	using Microsoft.Xna.Framework;

	/// <summary>
	/// Forwards every event to each provider in order. When there are no providers, every call
	/// returns without doing anything.
	/// </summary>
	internal abstract class AnalyticsManagerBase
	{
		private IAnalyticsProvider[] _providers;

		protected AnalyticsManagerBase()
		{
		}

		public virtual bool IsEnabled => this._providers != null && this._providers.Length > 0;

		/// <summary>
		/// Initializes the analytics manager.
		/// </summary>
		public void Initialize(params IAnalyticsProvider[] providers)
		{
			// Test devices get no providers at all, so IsEnabled stays false and no provider is
			// ever initialized.
			if (this.IsTestDevice)
			{
				Trace.Write(0x_0F78_9D64, "Disabling analytics for test environment");

				// Disable for test environment.
				this._providers = null;
				return;
			}

			this._providers = providers;

			// Providers are initialized in the order given, and an exception from one stops the
			// ones after it.
			foreach (IAnalyticsProvider provider in providers)
			{
				provider.Initialize();
			}
		}

		protected virtual bool IsTestDevice
		{
			get
			{
				// Reads the "firebase.test.lab" system setting, compared as "true" without regard
				// to case. A missing setting counts as a normal device.
				string value = Android.Provider.Settings.System.GetString(
					Game.Activity.ContentResolver,
					"firebase.test.lab");
				return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
			}
		}

		#region Generic Event APIs

		/// <summary>
		/// Activates the analytics.
		/// </summary>
		public void Activate()
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.Activate();
			}
		}

		/// <summary>
		/// Sets the user id.
		/// </summary>
		/// <param name="userId">Player account id.</param>
		public void SetUserId(string userId)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.SetUserId(userId);
			}
		}

		public void NavigateTo(string sceneName)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.NavigateTo(sceneName);
			}
		}

		#endregion Generic Event APIs

		#region Level Event APIs

		/// <summary>
		/// Starts tutorial level.
		/// </summary>
		public void StartTutorial()
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.StartTutorial();
			}
		}

		/// <summary>
		/// Records the tutorial step.
		/// </summary>
		public void TutorialStep(int level, int step)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.TutorialStep(level, step);
			}
		}

		/// <summary>
		/// Complete tutorial level.
		/// </summary>
		public void EndTutorial()
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.EndTutorial();
			}
		}

		/// <summary>
		/// Records the start of level.
		/// </summary>
		/// <param name="levelInfo">Level information.</param>
		public void StartLevel(LevelInfo levelInfo)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.StartLevel(levelInfo);
			}
		}

		/// <summary>
		/// Records the completion of level.
		/// </summary>
		/// <param name="levelInfo">Level information.</param>
		/// <param name="success">Success indicator.</param>
		/// <param name="score">Player's score.</param>
		public void EndLevel(LevelInfo levelInfo, bool success, int? score = null)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.EndLevel(levelInfo, success, score);
			}
		}

		/// <summary>
		/// Records the progress of completed level.
		/// </summary>
		/// <param name="level">Completed level number.</param>
		public void LevelUp(int level)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.LevelUp(level);
			}
		}

		#endregion Level Event APIs

		#region Economy Event APIs

		/// <summary>
		/// Records the earnings of virtual currency.
		/// </summary>
		/// <param name="virtualCurrencyName">Type name of virtual currency such as HARD and SOFT.</param>
		/// <param name="amount">Amount earned.</param>
		/// <param name="sourceCategory">The category of source such as store, battle.</param>
		/// <param name="sourceName">The specific source name in source category.</param>
		public void EarnVirtualCurrency(string virtualCurrencyName, int amount, string sourceCategory, string sourceName)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.EarnVirtualCurrency(virtualCurrencyName, amount, sourceCategory, sourceName);
			}
		}

		/// <summary>
		/// Records the spending of virtual currency.
		/// </summary>
		/// <param name="virtualCurrencyName">Type name of virtual currency such as HARD and SOFT.</param>
		/// <param name="amount">Amount spent.</param>
		/// <param name="itemCategory">The category of item such as nitro, bomb and new player kit.</param>
		/// <param name="itemName">Name of item.</param>
		public void SpendVirtualCurrency(string virtualCurrencyName, int amount, string itemCategory, string itemName)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.SpendVirtualCurrency(virtualCurrencyName, amount, itemCategory, itemName);
			}
		}

		#endregion Economy Event APIs

		#region UA Event APIs

		/// <summary>
		/// Records new player registration event.
		/// </summary>
		/// <param name="methodName">Method of player registration.</param>
		public void RegisterPlayer(string methodName)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.RegisterPlayer(methodName);
			}
		}

		#endregion UA Event APIs

		#region Promotion Event APIs

		/// <summary>
		/// Records the selection or viewing of content in the app.
		/// </summary>
		/// <param name="contentCategory">Item category (content type).</param>
		/// <param name="contentName">Name of content (item name).</param>
		public void SelectContent(string contentCategory, string contentName)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.SelectContent(contentCategory, contentName);
			}
		}

		/// <summary>
		/// Records the player's rating of a app content, such as an article, stream, or in-app purchase.
		/// </summary>
		/// <param name="contentCategory">Category of content (Item category/content type).</param>
		/// <param name="contentName">Content name (In-app item name).</param>
		/// <param name="ratingName">Rating name. Optional but required if ratingValue is not set.</param>
		/// <param name="ratingValue">Rating value between 0 and 5. Optional but required if ratingName is not set.</param>
		/// <exception cref="ArgumentNullException">Argument is null.</exception>
		public void RateContent(string contentCategory, string contentName, string ratingName = null, int? ratingValue = null)
		{
			// Checked before IsEnabled, so a call with neither rating throws even while analytics
			// is off.
			if (ratingName == null && !ratingValue.HasValue)
			{
				throw new ArgumentNullException(nameof(ratingName));
			}

			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.RateContent(contentCategory, contentName, ratingName, ratingValue);
			}
		}

		/// <summary>
		/// Records the redemption of an item within the App.
		/// </summary>
		/// <param name="itemName">Item that was redeemed.</param>
		/// <param name="value">Quantity of item that was redeemed.</param>
		public void RedeemItem(string itemName, int? value = null)
		{
			if (!IsEnabled)
			{
				return;
			}

			foreach (IAnalyticsProvider provider in this._providers)
			{
				provider.RedeemItem(itemName, value);
			}
		}

		#endregion Promotion Event APIs
	}

	/// <summary>
	/// NameParts is kept as the caller's array, not copied. Providers join it with ':' or '_' to
	/// form the level name.
	/// </summary>
	internal class LevelInfo
	{
		private readonly string[] _nameParts;

		public LevelInfo(params string[] nameParts)
		{
			// At least one part is needed so the joined level name is never empty.
			if (nameParts == null || nameParts.Length < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(nameParts));
			}

			this._nameParts = nameParts;
		}

		public string[] NameParts => this._nameParts;

		public int? Rating { get; set; }
	}
}
