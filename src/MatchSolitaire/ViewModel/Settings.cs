/*
 * Keeps a single, process-wide cache of the app's persisted settings and writes changes through to
 * the local key-value settings store held by the service registry. Initialize reads every key once
 * under a lock and falls back to a fixed default when a key is missing or its value is rejected;
 * most getters and some setters call it lazily. A typical setter first writes to the store, then
 * updates the backing field, then raises PropertyChanged for bound views. Binary values are kept
 * in the store as Base64 strings through private TryGetValue/SetValue overloads. Several booleans
 * share one persisted bit-flag integer, and per-save statistics and journey settings are stored
 * under keys built from a save name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
	/// <summary>
	/// Bound views subscribe to PropertyChanged. Each persisted setting is a const storage key
	/// paired with a cached backing field.
	/// </summary>
	internal sealed class Settings : INotifyPropertyChanged
	{
		/// <summary>
		/// The constructor is private, so this field is the only instance.
		/// </summary>
		public static readonly Settings Instance = new Settings();

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Fallback for StartPageIndex when no start page has been stored.
		/// </summary>
		public const int DefaultStartFlipViewIndex = 1;

		/// <summary>
		/// Set only as the last step of Initialize. Getters read it outside the lock and call
		/// Initialize when it is still false.
		/// </summary>
		bool _initialized;
			
		public int MatchSoundEffectInstance;

		/// <summary>
		/// The key strings are the names under which values already sit in the store. Renaming one
		/// makes existing saved values unreachable, and that setting falls back to its default.
		/// </summary>
		const string LocaleKey = "locale";
		string _locale;

		const string MatchTypeKey = "matchType";
		MatchType _matchType;

		const string SuitTypeKey = "suitType";
		SuitType _suitType;

		const string DeckTypeKey = "deckType";
		DeckType _deckType;

		const string GameTypeKey = "gameType";
		GameType _gameType;

		const string QuestSeedKey = "questSeed";
		int _questSeed;

		const string QuestLevelKey = "questLevel";
		int _questLevel;
			
		const string CupcakeSeedKey = "cupcakeSeed";
		int _cupcakeSeed;

		const string CupcakeLevelKey = "cupcakeLevel";
		int _cupcakeLevel;
			
		/// <summary>
		/// The stored name says "seed" while the member says period; the string has to stay as it
		/// is so existing values still load.
		/// </summary>
		const string DailyPeriodKey = "dailySeed";
		int _dailyPeriod;

		const string DailyLevelKey = "dailyLevel";
		int _dailyLevel;

		/// <summary>
		/// Persisted as the Base64 text of GameSeriesStatistics.ToBytes, through the byte[]
		/// SetValue helper.
		/// </summary>
		const string DailyStatisticsKey = "dailyStatistics";
		GameSeriesStatistics _dailyStatistics;

		const string DailyBonusPeriodKey = "dailyBonusSeed";
		int _dailyBonusPeriod;

		const string DailyBonusLevelKey = "dailyBonusLevel";
		int _dailyBonusLevel;
			
		const string DailyBonusStatisticsKey = "dailyBonusStatistics";
		GameSeriesStatistics _dailyBonusStatistics;

		const string DailyTwosPeriodKey = "dailyTwosSeed";
		int _dailyTwosPeriod;

		const string DailyTwosLevelKey = "dailyTwosLevel";
		int _dailyTwosLevel;

		const string DailyTwosStatisticsKey = "dailyTwosStatistics";
		GameSeriesStatistics _dailyTwosStatistics;

		const string DailyThreesPeriodKey = "dailyThreesSeed";
		int _dailyThreesPeriod;

		const string DailyThreesLevelKey = "dailyThreesLevel";
		int _dailyThreesLevel;

		const string DailyThreesStatisticsKey = "dailyThreesStatistics";
		GameSeriesStatistics _dailyThreesStatistics;

		const string WeeklyPeriodKey = "weeklySeed";
		int _weeklyPeriod;

		const string WeeklyLevelKey = "weeklyLevel";
		int _weeklyLevel;

		const string WeeklyStatisticsKey = "weeklyStatistics";
		GameSeriesStatistics _weeklyStatistics;

		const string TutorialLevelKey = "tutorialLevel";
		int _tutorialLevel;

		const string DeckThemeKey = "deckTheme";
		int _deckTheme;

		const string DarkModeKey = "darkMode";
		bool _darkMode; // ダークモード

        const string UndoButtonKey = "undoButton";
        /// <summary>
        /// Falls back to -1 rather than 0 when the key is absent.
        /// </summary>
        int _undoButton;
        const string GameCounterKey = "gameCounter";
        int _gameCounter;

		const string StartPageIndexKey = "startPage";
		int _startPageIndex;

		const string SelectedSectionIndexKey = "section";
		int _selectedSectionIndex;

		/// <summary>
		/// May be null, either when nothing was stored or when the stored string was empty.
		/// </summary>
		const string TileIndexesKey = "tileIndexes";
		byte[] _tileIndexes;

		const string LevelTileIndexesKey = "levelTileIndexes";
		byte[] _levelTileIndexes;

		/// <summary>
		/// Serialized to and from bytes by HintFlags, then stored as Base64.
		/// </summary>
		const string HintFlagsKey = "hintFlags";
		Dictionary<int, bool> _hintFlags;

		const string SoundEnabledKey = "sound";
		bool _soundEnabled;

		const string UpgradeVersionKey = "version";
		/// <summary>
		/// Persisted as the Version's string form and parsed back in Initialize.
		/// </summary>
		Version _upgradeVersion;

		const string SyncedLevelIndexKey = "syncedLevel";
		int _syncedLevelIndex;				

		const string EventSettingsKey = "event";
		EventSettings _eventSettings;

		const string EventTeamIdKey = "teamId";
		int _eventTeamId;

		const string EventReminderIdKey = "eventReminderId";
		int _eventReminderId;

		const string DeviceIdKey = "deviceId";
		DeviceIdentifier _deviceId;

		const string AccessTokenKey = "accessToken";
		/// <summary>
		/// Raw bytes, persisted Base64-encoded; null when absent.
		/// </summary>
		byte[] _accessToken;

		const string ProofKeyKey = "proofKey";
		byte[] _proofKey;

		const string PlayerSettingsKey = "player";
		PlayerSettings _playerSettings;

		const string StateFlagsKey = "state";
		/// <summary>
		/// Several boolean settings packed into one stored integer; see SetFlags and HasFlags.
		/// </summary>
		StateFlags _stateFlags;

		const string IsAdvertisingDisabledOverrideKey = "aov";
		/// <summary>
		/// Three states: null means the key is absent from the store, and true or false are
		/// explicit stored values.
		/// </summary>
		bool? _isAdvertisingDisabledOverride;

		const string JourneyDifficultyKey = "difficulty";
		int _journeyDifficulty;

		/// <summary>
		/// Held in memory only; it is never written to the store.
		/// </summary>
		bool _isDeveloperModeEnabled;
		/// <summary>
		/// Plain public fields that are not persisted and raise no change notification.
		/// </summary>
		public bool IsDemoModeEnabled;
		public bool IsAutoPlayEnabled;
		public bool IsDialogDisabled;
		public bool IsGameClientDisabled;

		/// <summary>
		/// The remote property names also serve as the local storage keys for these values, so a
		/// value written by the setter is what Initialize reads next time.
		/// </summary>
		public const string RemoteFirstAdsLevelPropertyName = "ads_level";
		public const int RemoteFirstAdsLevelDefaultValue = 26;
		int _firstAdsLevel;

		public const string RemoteIsBannerEnabledPropertyName = "banner_enabled";
		public const bool RemoteIsBannerEnabledDefaultValue = true;
		bool _isBannerEnabled;

		public const string RemoteInterstitialPacingIntervalPropertyName = "ad_interval_seconds";
		/// <summary>
		/// Stored as a whole number of seconds, so the default is persisted and reloaded as 120.
		/// </summary>
		public static readonly TimeSpan RemoteInterstitialPacingIntervalDefaultValue = TimeSpan.FromSeconds(120.0);
		TimeSpan _interstitialPacingInterval;

        Settings()
		{
		}

		/// <summary>
		/// Resolves the store from the registry on every access instead of caching it.
		/// </summary>
		ISettingsService LocalSettings => ServiceRegistry.Default.LocalSettings;
		/// <summary>
		/// Guards Initialize so that concurrent first calls load the store only once.
		/// </summary>
		readonly object _syncObject = new object();

		/// <summary>
		/// Loads every persisted value into its field. Later calls, and any call that was waiting
		/// on the lock when the first one finished, see _initialized set and return at once.
		/// </summary>
		public void Initialize()
		{
			lock (_syncObject)
			{
				if (!_initialized)
				{
					// No fallback is assigned here, unlike the other settings.
					ServiceRegistry.Default.LocalSettings.TryGetValue(LocaleKey, out _locale);

					// The stored int is cast to the enum and then validated. A missing key or a
					// value IsValidType rejects both fall back to Match3, so the field never holds
					// an invalid type.
					if (ServiceRegistry.Default.LocalSettings.TryGetValue(MatchTypeKey, out int typeValue) && CardGameParameters.IsValidType((MatchType)typeValue))
					{
						_matchType = (MatchType)typeValue;
					}
					else
					{
						_matchType = MatchType.Match3;
					}

					// Reuses typeValue. Each branch overwrites it before testing it.
					if (ServiceRegistry.Default.LocalSettings.TryGetValue(SuitTypeKey, out typeValue) && CardGameParameters.IsValidType((SuitType)typeValue))
					{
						_suitType = (SuitType)typeValue;
					}
					else
					{
						_suitType = SuitType.OneSuit;
					}

					if (ServiceRegistry.Default.LocalSettings.TryGetValue(DeckTypeKey, out typeValue) && CardGameParameters.IsValidType((DeckType)typeValue))
					{
						_deckType = (DeckType)typeValue;
					}
					else
					{
						_deckType = DeckType.HalfDeck;
					}

					if (ServiceRegistry.Default.LocalSettings.TryGetValue(GameTypeKey, out typeValue) && CardGameParameters.IsValidType((GameType)typeValue))
					{
						_gameType = (GameType)typeValue;
					}
					else
					{
						_gameType = GameType.Open;
					}

					// The explicit zero replaces whatever the store's TryGetValue left in the out
					// field on failure, so an absent key always means 0. The same pattern follows
					// for each int setting.
					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(QuestSeedKey, out _questSeed))
					{
						_questSeed = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(QuestLevelKey, out _questLevel))
					{
						_questLevel = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(CupcakeSeedKey, out _cupcakeSeed))
					{
						_cupcakeSeed = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(CupcakeLevelKey, out _cupcakeLevel))
					{
						_cupcakeLevel = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyPeriodKey, out _dailyPeriod))
					{
						_dailyPeriod = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyLevelKey, out _dailyLevel))
					{
						_dailyLevel = 0;
					}

					// Uses the Base64 byte[] helper. A key that is present but holds an empty
					// string still returns true, with null bytes, and those null bytes are passed
					// to FromBytes.
					if (TryGetValue(DailyStatisticsKey, out byte[] dailyStatisticsBytes))
					{
						_dailyStatistics = GameSeriesStatistics.FromBytes(dailyStatisticsBytes);
					}
					else
					{
						_dailyStatistics = GameSeriesStatistics.Empty;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyBonusPeriodKey, out _dailyBonusPeriod))
					{
						_dailyBonusPeriod = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyBonusLevelKey, out _dailyBonusLevel))
					{
						_dailyBonusLevel = 0;
					}

					if (TryGetValue(DailyBonusStatisticsKey, out byte[] dailyBonusStatisticsBytes))
					{
						_dailyBonusStatistics = GameSeriesStatistics.FromBytes(dailyBonusStatisticsBytes);
					}
					else
					{
						_dailyBonusStatistics = GameSeriesStatistics.Empty;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyTwosPeriodKey, out _dailyTwosPeriod))
					{
						_dailyTwosPeriod = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyTwosLevelKey, out _dailyTwosLevel))
					{
						_dailyTwosLevel = 0;
					}

					if (TryGetValue(DailyTwosStatisticsKey, out byte[] dailyTwosStatisticsBytes))
					{
						_dailyTwosStatistics = GameSeriesStatistics.FromBytes(dailyTwosStatisticsBytes);
					}
					else
					{
						_dailyTwosStatistics = GameSeriesStatistics.Empty;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyThreesPeriodKey, out _dailyThreesPeriod))
					{
						_dailyThreesPeriod = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DailyThreesLevelKey, out _dailyThreesLevel))
					{
						_dailyThreesLevel = 0;
					}

					if (TryGetValue(DailyThreesStatisticsKey, out byte[] dailyThreesStatisticsBytes))
					{
						_dailyThreesStatistics = GameSeriesStatistics.FromBytes(dailyThreesStatisticsBytes);
					}
					else
					{
						_dailyThreesStatistics = GameSeriesStatistics.Empty;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(WeeklyPeriodKey, out _weeklyPeriod))
					{
						_weeklyPeriod = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(WeeklyLevelKey, out _weeklyLevel))
					{
						_weeklyLevel = 0;
					}

					if (TryGetValue(WeeklyStatisticsKey, out byte[] weeklyStatisticsBytes))
					{
						_weeklyStatistics = GameSeriesStatistics.FromBytes(weeklyStatisticsBytes);
					}
					else
					{
						_weeklyStatistics = GameSeriesStatistics.Empty;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(TutorialLevelKey, out _tutorialLevel))
					{
						_tutorialLevel = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DeckThemeKey, out _deckTheme))
					{
						_deckTheme = 0;
					}

                    //ダークモード
					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(DarkModeKey,  out _darkMode))
					{
						_darkMode = false;
					}

                    //アンドゥ
                    if (!ServiceRegistry.Default.LocalSettings.TryGetValue(UndoButtonKey, out _undoButton))
                    {
                        _undoButton = -1;
                    }
                    if (!ServiceRegistry.Default.LocalSettings.TryGetValue(GameCounterKey, out _gameCounter))
                    {
                        _gameCounter = 0;
                    }

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(StartPageIndexKey, out _startPageIndex))
					{
						// DefaultStartFlipViewIndex, which is 1.
						_startPageIndex = DefaultStartFlipViewIndex;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(SelectedSectionIndexKey, out _selectedSectionIndex))
					{
						// -1 when no section has been stored.
						_selectedSectionIndex = -1;
					}

					if (!TryGetValue(TileIndexesKey, out _tileIndexes))
					{
						_tileIndexes = null;
					}

					if (!TryGetValue(LevelTileIndexesKey, out _levelTileIndexes))
					{
						_levelTileIndexes = null;
					}

					if (TryGetValue(HintFlagsKey, out byte[] flagsBytes))
					{
						// Only hint flags and player settings catch deserialization errors. Here
						// stored bytes that make FromBytes throw are replaced with an empty
						// dictionary.
						try
						{
							_hintFlags = HintFlags.FromBytes(flagsBytes);
						}
						catch
						{
							_hintFlags = new Dictionary<int, bool>();
						}
					}
					else
					{
						_hintFlags = new Dictionary<int, bool>();
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(SoundEnabledKey,  out _soundEnabled))
					{
						// Sound is on when nothing has been stored.
						_soundEnabled = true;
					}
						
					if (ServiceRegistry.Default.LocalSettings.TryGetValue(UpgradeVersionKey, out string upgradeVersionValue))
					{
						// Parses the string written by the UpgradeVersion setter. With no stored
						// value the result is 0.0, so any real version compares greater.
						_upgradeVersion = new Version(upgradeVersionValue);
					}
					else
					{
						_upgradeVersion = new Version(0, 0);
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(SyncedLevelIndexKey, out _syncedLevelIndex))
					{
						_syncedLevelIndex = 0;
					}
						
					// Null when absent; the EventSettings setter removes the key when null is
					// assigned.
					if (TryGetValue(EventSettingsKey, out byte[] eventSettingsBytes))
					{
						_eventSettings = EventSettings.FromBytes(eventSettingsBytes);
					}
					else
					{
						_eventSettings = null;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(EventTeamIdKey, out _eventTeamId))
					{
						_eventTeamId = 0;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(EventReminderIdKey, out _eventReminderId))
					{
						_eventReminderId = 0;
					}

					if (TryGetValue(DeviceIdKey, out byte[] deviceIdBytes))
					{
						// Rebuilt from the bytes that the DeviceId setter stored through
						// ToByteArray.
						_deviceId = new DeviceIdentifier(deviceIdBytes);
					}
					else
					{
						_deviceId = null;
					}

					if (!TryGetValue(AccessTokenKey, out _accessToken))
					{
						_accessToken = null;
					}

					if (!TryGetValue(ProofKeyKey, out _proofKey))
					{
						_proofKey = null;
					}

					if (TryGetValue(PlayerSettingsKey, out byte[] playerSettingsBytes))
					{
						try
						{
							// A corrupt blob is replaced with fresh defaults instead of failing
							// the whole load.
							_playerSettings = PlayerSettings.FromBytes(playerSettingsBytes);
						}
						catch
						{
							_playerSettings = new PlayerSettings();
						}
					}
					else
					{
						_playerSettings = new PlayerSettings();
					}

					// Reads through the LocalSettings property, which is the same registry store
					// as the direct calls.
					if (LocalSettings.TryGetValue(StateFlagsKey, out int flags))
					{
						_stateFlags = (StateFlags)flags;
					}
					else
					{
						// Default is bit 1, so a fresh install has the flip-view hint on and every
						// other flag off.
						_stateFlags = StateFlags.Default;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(RemoteFirstAdsLevelPropertyName, out _firstAdsLevel))
					{
						_firstAdsLevel = RemoteFirstAdsLevelDefaultValue;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(RemoteIsBannerEnabledPropertyName, out _isBannerEnabled))
					{
						_isBannerEnabled = RemoteIsBannerEnabledDefaultValue;
					}

					// Stored as whole seconds. With no stored value: 120.0 seconds → (int)120 →
					// TimeSpan of 120 s.
					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(RemoteInterstitialPacingIntervalPropertyName, out int intervalSeconds))
					{
						intervalSeconds = (int)RemoteInterstitialPacingIntervalDefaultValue.TotalSeconds;
					}
					_interstitialPacingInterval = TimeSpan.FromSeconds(intervalSeconds);

					// Only a stored boolean produces a value. Without one the override stays null.
					if (ServiceRegistry.Default.LocalSettings.TryGetValue(IsAdvertisingDisabledOverrideKey, out bool isDisabled))
					{
						_isAdvertisingDisabledOverride = isDisabled;
					}
					else
					{
						_isAdvertisingDisabledOverride = null;
					}

					if (!ServiceRegistry.Default.LocalSettings.TryGetValue(JourneyDifficultyKey, out _journeyDifficulty))
					{
						// Defaults to 1, not 0.
						_journeyDifficulty = 1;
					}

					// Set last, so the flag turns true only after every field above has been
					// assigned.
					_initialized = true;
				}
			}
		}
			
		/// <summary>
		/// Reads a Base64 string. It returns false only when the key is absent; an empty stored
		/// string returns true with value null. Example: a stored "" gives true and null.
		/// </summary>
		bool TryGetValue(string key, out byte[] value)
		{
			value = null;
			if (!LocalSettings.TryGetValue(key, out string saveValue))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(saveValue))
			{
				value = Convert.FromBase64String(saveValue);
			}
			return true;
		}

		/// <summary>
		/// Encodes bytes as Base64 before storing. A null array is written as a null string instead
		/// of removing the key.
		/// </summary>
		void SetValue(string key, byte[] value)
		{
			string saveValue;
			if (value == null)
			{
				saveValue = null;
			}
			else
			{
				saveValue = Convert.ToBase64String(value);
			}
			LocalSettings.SetValue(key, saveValue);
		}

		/// <summary>
		/// Reads a float stored as four big-endian bytes in Base64. Unlike the byte[] overload, an
		/// empty string counts as missing and returns false.
		/// </summary>
		bool TryGetValue(string key, out float value)
		{
			value = 0;
			if (!LocalSettings.TryGetValue(key, out string saveValue))
			{
				return false;
			}
			if (string.IsNullOrEmpty(saveValue))
			{
				return false;
			}
			var bytes = Convert.FromBase64String(saveValue);
			// The bytes are stored big-endian, so on little-endian hardware they are reversed back
			// before BitConverter reads them.
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			value = BitConverter.ToSingle(bytes, 0);
			return true;
		}

		/// <summary>
		/// Example: 1.0f gives little-endian bytes 00 00 80 3F, which are reversed to 3F 80 00 00
		/// and stored as "P4AAAA==".
		/// </summary>
		void SetValue(string key, float value)
		{
			var bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			var saveValue = Convert.ToBase64String(bytes);
			LocalSettings.SetValue(key, saveValue);
		}

		/// <summary>
		/// Raises PropertyChanged only on an actual change. Nothing is persisted.
		/// </summary>
		public bool IsDeveloperModeEnabled
		{
			get
			{
				return _isDeveloperModeEnabled;
			}
			set 
			{
				if (value != _isDeveloperModeEnabled)
				{
					_isDeveloperModeEnabled = value;
					NotifyPropertyChanged("IsDeveloperModeEnabled");
				}
			}
		}

		/// <summary>
		/// Assigning null deletes the stored key, so the next Initialize also reads null.
		/// </summary>
		internal bool? IsAdvertisingDisabledOverride
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _isAdvertisingDisabledOverride;
			}
			set
			{
				if (value != _isAdvertisingDisabledOverride)
				{
					if (value != null)
					{
						ServiceRegistry.Default.LocalSettings.SetValue(IsAdvertisingDisabledOverrideKey, value.Value);
					}
					else
					{
						ServiceRegistry.Default.LocalSettings.RemoveValue(IsAdvertisingDisabledOverrideKey);
					}
					_isAdvertisingDisabledOverride = value;
					NotifyPropertyChanged(nameof(IsAdvertisingDisabledOverride));
				}
			}
		}
			
		/// <summary>
		/// Unlike the plain settings below, the setter initializes first, so it compares the new
		/// value with the loaded one rather than with the field's zero default.
		/// </summary>
		public int FirstAdsLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _firstAdsLevel;
			}
			set
			{
				if (!_initialized)
				{
					Initialize();
				}
				if (value != _firstAdsLevel)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(RemoteFirstAdsLevelPropertyName, value);
					_firstAdsLevel = value;
					NotifyPropertyChanged(nameof(FirstAdsLevel));
				}
			}				
		}

		public bool IsBannerEnabled
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _isBannerEnabled;
			}
			set
			{
				if (!_initialized)
				{
					Initialize();
				}
				if (value != _isBannerEnabled)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(RemoteIsBannerEnabledPropertyName, value);
					_isBannerEnabled = value;
					NotifyPropertyChanged(nameof(IsBannerEnabled));
				}
			}				
		}

		/// <summary>
		/// Only whole seconds are persisted: assigning 90.7 s stores 90, and the next Initialize
		/// loads 90 s while this instance still holds 90.7 s.
		/// </summary>
		public TimeSpan InterstitialPacingInterval
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _interstitialPacingInterval;
			}
			set
			{
				if (!_initialized)
				{
					Initialize();
				}
				if (value != _interstitialPacingInterval)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(RemoteInterstitialPacingIntervalPropertyName, (int)value.TotalSeconds);
					_interstitialPacingInterval = value;
					NotifyPropertyChanged(nameof(InterstitialPacingInterval));
				}
			}
		}

		/// <summary>
		/// Reads the four public properties, so calling it also triggers lazy initialization.
		/// </summary>
		public CardGameParameters GetGameParameters()
		{
			return CardGameParameters.Create(MatchType, SuitType, DeckType, GameType);
		}

		public string Locale
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _locale;
			}
			set
			{
				if (value != _locale)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(LocaleKey, value);
					_locale = value;
					NotifyPropertyChanged("Locale");
				}
			}
		}

		/// <summary>
		/// The setter rejects any value IsValidType does not accept before anything is written to
		/// the store.
		/// </summary>
		public MatchType MatchType
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _matchType;
			}
			set
			{
				if (!CardGameParameters.IsValidType(value))
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				if (value != _matchType)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(MatchTypeKey, (int)value);
					_matchType = value;
					NotifyPropertyChanged("MatchType");
				}
			}
		}

		public SuitType SuitType
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _suitType;
			}
			set
			{
				if (!CardGameParameters.IsValidType(value))
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				if (value != _suitType)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(SuitTypeKey, (int)value);
					_suitType = value;
					NotifyPropertyChanged("SuitType");
				}
			}
		}

		public DeckType DeckType
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _deckType;
			}
			set
			{
				if (!CardGameParameters.IsValidType(value))
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				if (value != _deckType)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(DeckTypeKey, (int)value);
					_deckType = value;
					NotifyPropertyChanged("DeckType");
				}
			}
		}

		public GameType GameType
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (GameType.Open);
			}
			// Validates with IsValidType, then persists and notifies only when the value differs
			// from the cached field.
			set
			{
				if (!CardGameParameters.IsValidType(value))
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				if (value != _gameType)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(GameTypeKey, (int)value);
					_gameType = value;
					NotifyPropertyChanged("GameType");
				}
			}
		}			

		/// <summary>
		/// This setter, like the other seed, level and period setters, writes and notifies on every
		/// assignment, even when the value is unchanged.
		/// </summary>
		public int QuestSeed
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _questSeed;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(QuestSeedKey, value);
				_questSeed = value;
				NotifyPropertyChanged(nameof(QuestSeed));
			}
		}

		public int QuestLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _questLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(QuestLevelKey, value);
				_questLevel = value;
				NotifyPropertyChanged(nameof(QuestLevel));
			}
		}
			
		public int CupcakeSeed 
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _cupcakeSeed;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(CupcakeSeedKey, value);
				_cupcakeSeed = value;
				NotifyPropertyChanged(nameof(CupcakeSeed));
			}
		}

		public int CupcakeLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _cupcakeLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(CupcakeLevelKey, value);
				_cupcakeLevel = value;
				NotifyPropertyChanged(nameof(CupcakeLevel));
			}
		}

		public int DailyPeriod
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyPeriod;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyPeriodKey, value);
				_dailyPeriod = value;
				NotifyPropertyChanged(nameof(DailyPeriod));
			}
		}

		public int DailyLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyLevelKey, value);
				_dailyLevel = value;
				NotifyPropertyChanged(nameof(DailyLevel));
			}
		}

		/// <summary>
		/// The setter serializes with ToBytes and stores the result as Base64. Initialize reverses
		/// this through FromBytes.
		/// </summary>
		public GameSeriesStatistics DailyStatistics 
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyStatistics;
			}
			set
			{
				var bytes = value.ToBytes();
				SetValue(DailyStatisticsKey, bytes);
				_dailyStatistics = value;
				NotifyPropertyChanged(nameof(DailyStatistics));
			}
		}

		public int DailyBonusPeriod
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyBonusPeriod;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyBonusPeriodKey, value);
				_dailyBonusPeriod = value;
				NotifyPropertyChanged(nameof(DailyBonusPeriod));
			}
		}

		public int DailyBonusLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyBonusLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyBonusLevelKey, value);
				_dailyBonusLevel = value;
				NotifyPropertyChanged(nameof(DailyBonusLevel));
			}
		}

		public GameSeriesStatistics DailyBonusStatistics 
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyBonusStatistics;
			}
			// Same write-through as DailyStatistics, under the daily bonus key.
			set
			{
				var bytes = value.ToBytes();
				SetValue(DailyBonusStatisticsKey, bytes);
				_dailyBonusStatistics = value;
				NotifyPropertyChanged(nameof(DailyBonusStatistics));
			}
		}

		public int DailyTwosPeriod
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyTwosPeriod;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyTwosPeriodKey, value);
				_dailyTwosPeriod = value;
				NotifyPropertyChanged(nameof(DailyTwosPeriod));
			}
		}

		public int DailyTwosLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyTwosLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyTwosLevelKey, value);
				_dailyTwosLevel = value;
				NotifyPropertyChanged(nameof(DailyTwosLevel));
			}
		}

		public GameSeriesStatistics DailyTwosStatistics 
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyTwosStatistics;
			}
			set
			{
				var bytes = value.ToBytes();
				SetValue(DailyTwosStatisticsKey, bytes);
				_dailyTwosStatistics = value;
				NotifyPropertyChanged(nameof(DailyTwosStatistics));
			}
		}

		public int DailyThreesPeriod
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyThreesPeriod;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyThreesPeriodKey, value);
				_dailyThreesPeriod = value;
				NotifyPropertyChanged(nameof(DailyThreesPeriod));
			}
		}

		public int DailyThreesLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyThreesLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DailyThreesLevelKey, value);
				_dailyThreesLevel = value;
				NotifyPropertyChanged(nameof(DailyThreesLevel));
			}
		}

		public GameSeriesStatistics DailyThreesStatistics 
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _dailyThreesStatistics;
			}
			set
			{
				var bytes = value.ToBytes();
				SetValue(DailyThreesStatisticsKey, bytes);
				_dailyThreesStatistics = value;
				NotifyPropertyChanged(nameof(DailyThreesStatistics));
			}
		}

		public int WeeklyPeriod
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _weeklyPeriod;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(WeeklyPeriodKey, value);
				_weeklyPeriod = value;
				NotifyPropertyChanged(nameof(WeeklyPeriod));
			}
		}

		public int WeeklyLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _weeklyLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(WeeklyLevelKey, value);
				_weeklyLevel = value;
				NotifyPropertyChanged(nameof(WeeklyLevel));
			}
		}

		public GameSeriesStatistics WeeklyStatistics 
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _weeklyStatistics;
			}
			// Serializes with ToBytes and writes Base64 under the weekly statistics key.
			set
			{
				var bytes = value.ToBytes();
				SetValue(WeeklyStatisticsKey, bytes);
				_weeklyStatistics = value;
				NotifyPropertyChanged(nameof(WeeklyStatistics));
			}
		}

		public int TutorialLevel
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _tutorialLevel;
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(TutorialLevelKey, value);
				_tutorialLevel = value;
				NotifyPropertyChanged(nameof(TutorialLevel));
			}
		}
			
		public int DeckTheme
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (0);
			}
			// Persists the theme and raises the notification on every assignment.
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DeckThemeKey, value);
				_deckTheme = value;
				NotifyPropertyChanged(nameof(DeckTheme));
			}
		}

		public bool DarkMode
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_darkMode);
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(DarkModeKey, value);
				_darkMode = value;
				NotifyPropertyChanged(nameof(DarkMode));
			}
		}

        /// <summary>
        /// -1 comes from Initialize when nothing has been stored.
        /// </summary>
        public int UndoButton
        {
            get
            {
                if (!_initialized)
                {
                    Initialize();
                }
                return (_undoButton);
            }
            set
            {
                ServiceRegistry.Default.LocalSettings.SetValue(UndoButtonKey, value);
                _undoButton = value;
                NotifyPropertyChanged(nameof(UndoButton));
            }
        }

        /// <summary>
        /// Read by EnableLargePurchases to unlock large purchases.
        /// </summary>
        public int GameCounter
        {
            get
            {
                if (!_initialized)
                {
                    Initialize();
                }
                return (_gameCounter);
            }
            set
            {
                ServiceRegistry.Default.LocalSettings.SetValue(GameCounterKey, value);
                _gameCounter = value;
                NotifyPropertyChanged(nameof(GameCounter));
            }
        }

		/// <summary>
		/// Unlike QuestSeed, this setter writes and notifies only on an actual change.
		/// </summary>
		public int StartPageIndex {
			get {
				if(!_initialized) {
					Initialize();
				}
				return _startPageIndex;
			}
			set {
				if(_startPageIndex != value) {
					ServiceRegistry.Default.LocalSettings.SetValue(StartPageIndexKey, value);
					_startPageIndex = value;
					NotifyPropertyChanged(nameof(StartPageIndex));
				}
			}
		}

		public int SelectedSectionIndex {
			get {
				if(!_initialized) {
					Initialize();
				}
				return _selectedSectionIndex;
			}
			set {
				if(_selectedSectionIndex != value) {
					ServiceRegistry.Default.LocalSettings.SetValue(SelectedSectionIndexKey, value);
					_selectedSectionIndex = value;
					NotifyPropertyChanged(nameof(SelectedSectionIndex));
				}
			}
		}

		public byte[] TileIndexes
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_tileIndexes);
			}
			// Null is accepted: SetValue stores a null string instead of removing the key.
			set
			{
				SetValue(TileIndexesKey, value);
				_tileIndexes = value;
				NotifyPropertyChanged(nameof(TileIndexes));
			}
		}

		public byte[] LevelTileIndexes
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_levelTileIndexes);
			}
			set
			{
				SetValue(LevelTileIndexesKey, value);
				_levelTileIndexes = value;
				NotifyPropertyChanged(nameof(LevelTileIndexes));
			}
		}

		/// <summary>
		/// Bit values packed into the stored state integer. Default has the same bit as
		/// IsFlipViewHintEnabled, so for example Default with HasPurchased set is 2 | 8 = 10.
		/// </summary>
		[Flags]
		enum StateFlags
		{
			None = 0,
			Default = 1 << 1,
			IsStackHintEnabled = 1 << 0,
			IsFlipViewHintEnabled = 1 << 1,
			StarViewHidden = 1 << 2,
			HasPurchased = 1 << 3
		}

		/// <summary>
		/// Bit 0. It is off for a fresh install because Default sets only bit 1.
		/// </summary>
		public bool IsStackHintEnabled
		{
			get
			{
				return HasFlags(StateFlags.IsStackHintEnabled);
			}
			set
			{
				SetFlags(StateFlags.IsStackHintEnabled, value);
			}
		}

		/// <summary>
		/// Tests and sets the Default member, which has the same value, 1 &lt;&lt; 1, as
		/// IsFlipViewHintEnabled.
		/// </summary>
		public bool IsFlipViewHintEnabled
		{
			get
			{
				return HasFlags(StateFlags.Default);
			}
			set
			{
				SetFlags(StateFlags.Default, value);
			}
		}

		/// <summary>
		/// Bit 3. It is stored together with the other flags in the single state integer.
		/// </summary>
		public bool HasPurchased
		{
			get
			{
				return HasFlags(StateFlags.HasPurchased);
			}
			set
			{
				SetFlags(StateFlags.HasPurchased, value);
			}
		}

		/// <summary>
		/// The getter returns the live cached dictionary, so edits made to it in place reach the
		/// store only when a dictionary is assigned through the setter.
		/// </summary>
		public Dictionary<int, bool> HintFlagsDictionary
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_hintFlags);
			}
			set
			{
				// Null clears the stored key and resets the cache to an empty dictionary, which
				// matches what Initialize would produce with no stored value.
				if (value == null)
				{
					LocalSettings.RemoveValue(HintFlagsKey);
					_hintFlags = new Dictionary<int, bool>();
				}
				else
				{
					var hintFlagsBytes = HintFlags.ToBytes(value);
					SetValue(HintFlagsKey, hintFlagsBytes);
					_hintFlags = value;
				}
				NotifyPropertyChanged(nameof(HintFlagsDictionary));
			}
		}

		public bool SoundEnabled
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_soundEnabled);
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(SoundEnabledKey, value);
				_soundEnabled = value;
				NotifyPropertyChanged(nameof(SoundEnabled));
			}
		}

		public Version UpgradeVersion {
			get {
				if(!_initialized) {
					Initialize();
				}
				return _upgradeVersion;
			}
			// Stored via ToString so Initialize can parse it back with the Version constructor.
			set {
				ServiceRegistry.Default.LocalSettings.SetValue(UpgradeVersionKey, value.ToString());
				_upgradeVersion = value;
				NotifyPropertyChanged(nameof(UpgradeVersion));
			}
		}

		public int SyncedLevelIndex
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_syncedLevelIndex);
			}
			set
			{
				ServiceRegistry.Default.LocalSettings.SetValue(SyncedLevelIndexKey, value);
				_syncedLevelIndex = value;
				NotifyPropertyChanged(nameof(SyncedLevelIndex));
			}
		}

		public int EventTeamId
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _eventTeamId;
			}
			set
			{
				// The event identifiers persist and notify only on an actual change.
				if (value != _eventTeamId)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(EventTeamIdKey, value);
					_eventTeamId = value;
					NotifyPropertyChanged("EventTeamId");
				}
			}
		}

		public int EventReminderId
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _eventReminderId;
			}
			set
			{
				if (value != _eventReminderId)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(EventReminderIdKey, value);
					_eventReminderId = value;
					NotifyPropertyChanged("EventReminderId");
				}
			}
		}

		/// <summary>
		/// Read-only and private. InvitationCode mutates the returned object in place and then
		/// persists the whole object.
		/// </summary>
		PlayerSettings PlayerSettings
		{
			get 
			{
				if(!_initialized) {
					Initialize();
				}
				return _playerSettings;
			}
		}

		/// <summary>
		/// Requires a completed Initialize, otherwise it throws. InvitationCode reads
		/// PlayerSettings first, which initializes, so it always meets this requirement.
		/// </summary>
		void UpdatePlayerSettings()
		{
			if (!_initialized)
			{
				throw new InvalidOperationException();
			}
			// Writes the whole player settings blob, not just the changed field.
			var playerSettingsBytes = _playerSettings.ToBytes();
			SetValue(PlayerSettingsKey, playerSettingsBytes);
		}

		/// <summary>
		/// Reading goes through PlayerSettings, so the first access also loads all settings.
		/// </summary>
		public ulong InvitationCode
		{
			get
			{
				return PlayerSettings.InvitationCode;
			}
			set
			{
				if(value != PlayerSettings.InvitationCode) {
					PlayerSettings.InvitationCode = value;
					UpdatePlayerSettings();
					NotifyPropertyChanged(nameof(InvitationCode));
				}
			}
		}

		public DeviceIdentifier DeviceId
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_deviceId);
			}
			// Null removes the stored key, so Initialize will produce null again. Otherwise the
			// identifier is stored as Base64 of ToByteArray.
			set
			{
				if (value != null)
				{
					SetValue(DeviceIdKey, value.ToByteArray());
				}
				else
				{
					ServiceRegistry.Default.LocalSettings.RemoveValue(DeviceIdKey);
				}
				_deviceId = value;
				NotifyPropertyChanged(nameof(DeviceId));
			}
		}

		/// <summary>
		/// A null token is written through SetValue as a null string; Initialize then treats a
		/// present but empty value as null bytes.
		/// </summary>
		public byte[] AccessToken
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_accessToken);
			}
			set
			{
				SetValue(AccessTokenKey, value);
				_accessToken = value;
				NotifyPropertyChanged(nameof(AccessToken));
			}
		}

		public byte[] ProofKey
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return (_proofKey);
			}
			set
			{
				SetValue(ProofKeyKey, value);
				_proofKey = value;
				NotifyPropertyChanged(nameof(ProofKey));
			}
		}

		/// <summary>
		/// Looks up "stats_" plus the save name, for example "stats_level5".
		/// LevelStatistics.Default is returned when no entry exists.
		/// </summary>
		public LevelStatistics GetLevelStatistics(string saveName)
		{
			var name = GetLevelStatisticsSettingName(saveName);
			LevelStatistics result;
			if(TryGetValue(name, out byte[] statisticsBytes))
			{
				result = LevelStatistics.FromBytes(statisticsBytes);
			} 
			else
			{
				result = LevelStatistics.Default;
			}
			return result;
		}

		/// <summary>
		/// Overwrites the entry for this save name but raises no property change.
		/// </summary>
		public void SetLevelStatistics(string saveName, LevelStatistics value)
		{
			var name = GetLevelStatisticsSettingName(saveName);
			var bytes = value.ToBytes();
			SetValue(name, bytes);
		}

		/// <summary>
		/// Deletes the entry, after which GetLevelStatistics returns LevelStatistics.Default.
		/// </summary>
		public void RemoveLevelStatistics(string saveName)
		{
			var name = GetLevelStatisticsSettingName(saveName);
			LocalSettings.RemoveValue(name);
		}

		private string GetLevelStatisticsSettingName(string saveName)
		{
			// Invariant formatting keeps the key the same whatever the current culture is.
			return FormattableString.Invariant($"stats_{saveName}");
		}

		/// <summary>
		/// The key is the save name itself. A null result from FromBytes is treated like a missing
		/// entry and becomes JourneySettings.Default.
		/// </summary>
		public JourneySettings GetJourneySettings(string saveName)
		{
			var name = GetJourneySettingsName(saveName);
			JourneySettings result;
			if (TryGetValue(name, out byte[] bytes))
			{
				result = JourneySettings.FromBytes(bytes);
				if (result == null)
				{
					result = JourneySettings.Default;
				}
			}
			else
			{
				result = JourneySettings.Default;
			}
			return result;
		}

		/// <summary>
		/// Raises PropertyChanged with the storage key as the property name, so listeners must
		/// match on the save name.
		/// </summary>
		public void SetJourneySettings(string saveName, JourneySettings value)
		{
			var name = GetJourneySettingsName(saveName);
			var bytes = value.ToBytes();
			SetValue(name, bytes);
			NotifyPropertyChanged(name);
		}

		/// <summary>
		/// Also notifies under the save name, so listeners see the removal the same way as a set.
		/// </summary>
		public void RemoveJourneySettings(string saveName)
		{
			var name = GetJourneySettingsName(saveName);
			LocalSettings.RemoveValue(name);
			NotifyPropertyChanged(name);
		}

		private string GetJourneySettingsName(string saveName)
		{
			// Uses the save name unchanged as the key, so it must not equal any fixed key in this
			// class, such as "sound".
			return saveName;
		}

		internal EventSettings EventSettings
		{
			get
			{
				if (!_initialized)
				{
					Initialize();
				}
				return _eventSettings;
			}
			// Null deletes the stored key. Otherwise the value is serialized with ToBytes and
			// stored as Base64.
			set
			{
				if (value == null)
				{
					LocalSettings.RemoveValue(EventSettingsKey);
				}
				else
				{
					var bytes = value.ToBytes();
					SetValue(EventSettingsKey, bytes);
				}
				_eventSettings = value;
				NotifyPropertyChanged(nameof(EventSettings));
			}
		}

		/// <summary>
		/// Derived, not stored: a GameCounter of 49 gives false and 50 gives true. Reading
		/// GameCounter also triggers initialization.
		/// </summary>
		public bool EnableLargePurchases
		{
			get
			{
				return (GameCounter >= 50);
			}
		}

		/// <summary>
		/// Example: with the state at 2 (Default), setting HasPurchased gives 2 | 8 = 10, which is
		/// written. Clearing a bit that is already clear leaves the value unchanged and skips the
		/// write. No PropertyChanged is raised either way.
		/// </summary>
		void SetFlags(StateFlags flags, bool set)
		{
			if (!_initialized)
			{
				Initialize();
			}
			var originalStateFlags = _stateFlags;
			if (set)
			{
				_stateFlags |= flags;
			}
			else
			{
				_stateFlags &= ~flags;
			}

			if (_stateFlags != originalStateFlags)
			{
				LocalSettings.SetValue(StateFlagsKey, (int)_stateFlags);
			}
		}

		/// <summary>
		/// True only when every bit in the mask is set. Example: the state is 10 and the mask is 8,
		/// so 10 &amp; 8 = 8, which is true.
		/// </summary>
		bool HasFlags(StateFlags flags)
		{
			if (!_initialized)
			{
				Initialize();
			}
			return ((_stateFlags & flags) == flags);
		}

		public int JourneyDifficulty
		{
			get 
			{
				return (_journeyDifficulty);
			}
			// Persists and notifies only when the value actually changes.
			set
			{
				if (value != _journeyDifficulty)
				{
					ServiceRegistry.Default.LocalSettings.SetValue(JourneyDifficultyKey, value);
					_journeyDifficulty = value;
					NotifyPropertyChanged(nameof(JourneyDifficulty));
				}
			}
		}

		/// <summary>
		/// The null-conditional invoke makes raising the event a no-op when nothing is subscribed.
		/// </summary>
		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
