/*
 * A developer menu that toggles demo mode, auto-play and dialogs, steps through preset demo
 * journeys, resets or completes the daily challenge, and sets journey progress from typed input.
 * Handlers change shared singletons such as Settings.Instance, Journey.Main, SaveManager.Instance
 * and DailyChallenge.Instance. UpdateView reads those values back into the button captions, so the
 * toggle handlers call it after each change. The demo-level counter is static, so its place in the
 * cycle is kept across instances of the scene.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class DeveloperDemoScene : MenuScene<bool>
	{
		private TextButton _demoModeButton;
		private TextButton _demoLevelButton;
		private TextButton _autoPlayButton;
		private TextButton _dialogsButton;

		/// <summary>
		/// Cycle position from 0 to 4. Zero means no demo journey, and 1 to 4 each select a preset
		/// starting level and collectible.
		/// </summary>
		private static int _DemoLevel;

		#region Initialization

		public DeveloperDemoScene(GameBase game)
			: base(game)
		{
		}

		public override void Load()
		{
			base.Load();

			// These buttons start with an empty caption that UpdateView fills in. They are kept in
			// fields so it can rewrite them, while the three unstored buttons pass null and never
			// get a caption.
			_demoModeButton = AddButton("DEMO MODE", string.Empty, null, DemoMode_Pressed);
			_demoLevelButton = AddButton("DEMO LEVEL", string.Empty, null, DemoLevel_Pressed);
			_autoPlayButton = AddButton("AUTO PLAY", string.Empty, null, AutoPlay_Pressed);
			_dialogsButton = AddButton("DIALOGS", string.Empty, null, Dialogs_Pressed);
			AddButton("RESET DAILY", null, null, ResetDaily_Pressed);
			AddButton("COMPLETE DAILY", null, null, CompleteDaily_Pressed);
			// FurthestLevel_Pressed returns a Task, so SafeAsync.Action wraps it to fit the
			// button's action-style handler.
			AddButton("FURTHEST LEVEL", null, null, SafeAsync.Action(FurthestLevel_Pressed));
		}
		#endregion

		#region Update

		protected override void UpdateView()
		{
			base.UpdateView();

			_demoModeButton.Caption = (Settings.Instance.IsDemoModeEnabled ? "ENABLED" : "DISABLED");
			_demoLevelButton.Caption = (_DemoLevel == 0 ? "DISABLED" : "DEMO " + _DemoLevel);
			_autoPlayButton.Caption = (Settings.Instance.IsAutoPlayEnabled ? "ENABLED" : "DISABLED");
			// The caption is inverted from the flag: IsDialogDisabled being true shows "DISABLED".
			_dialogsButton.Caption = (Settings.Instance.IsDialogDisabled ? "DISABLED" : "ENABLED");
		}

		private void DemoMode_Pressed()
		{
			Settings.Instance.IsDemoModeEnabled = !Settings.Instance.IsDemoModeEnabled;

			// Turning demo mode on also turns off the game client, resets the synced level to 0
			// and sets the advertising override. Turning it off leaves those three settings
			// unchanged.
			if (Settings.Instance.IsDemoModeEnabled)
			{
				Settings.Instance.IsGameClientDisabled = true;
				Settings.Instance.SyncedLevelIndex = 0;
				Settings.Instance.IsAdvertisingDisabledOverride = true;
			}

			UpdateView();
		}

		/// <summary>
		/// When enabling, forces every demo-related setting on, deletes both journey saves,
		/// switches the journey into demo form, and restarts the game only if the demo journey was
		/// off before. When disabling, it restarts only if the demo journey was on.
		/// </summary>
		private void InitializeDemoJourney(bool enable)
		{
			if (enable)
			{
				// Read before ConfigureDemoJourney(true) changes the flag, so it reflects the
				// state before this call.
				var restart = !Journey.Main.IsDemoJourneyEnabled;

				Settings.Instance.IsDemoModeEnabled = true;
				Settings.Instance.IsGameClientDisabled = true;
				Settings.Instance.SyncedLevelIndex = 0;
				Settings.Instance.IsAdvertisingDisabledOverride = true;

				Settings.Instance.IsAutoPlayEnabled = true;
				Settings.Instance.IsDialogDisabled = true;

				Collectible.IsDebugModeEnabled = true;

				// Both the journey save and its replay save are deleted before the demo
				// configuration is applied.
				SaveManager.Instance.RemoveGame(Journey.Main.SaveName);
				SaveManager.Instance.RemoveGame(Journey.Main.ReplaySaveName);
				Journey.Main.ConfigureDemoJourney(true);

				if (restart)
				{
					GameMain.GameInstance.Restart();
				}
			}

			else
			{
				var restart = Journey.Main.IsDemoJourneyEnabled;

				Journey.Main.ConfigureDemoJourney(false);

				if (restart)
				{
					GameMain.GameInstance.Restart();
				}
			}
		}

		private void DemoLevel_Pressed()
		{
			// The counter wraps: 0 to 1, 2, 3, 4, then back to 0. For example, at 4 a press gives
			// 5, which resets to 0 and turns the demo journey off.
			_DemoLevel++;

			if (_DemoLevel > 4)
			{
				_DemoLevel = 0;
			}

			switch (_DemoLevel)
			{
				case 0:
					InitializeDemoJourney(false);
					break;

				case 1:
					// Each preset sets difficulty 1 and writes the same number as both furthest
					// and current level, such as 4 here. It does this before
					// InitializeDemoJourney, which may restart the game, and then queues that
					// preset's collectible.
					Journey.Main.DifficultyLevel = 1;
					var journeySettings = Settings.Instance.GetJourneySettings(Journey.Main.SaveName);
					journeySettings = journeySettings.SetFurthestLevel(4).SetCurrentLevel(4);
					Journey.Main.UpdateSettings(journeySettings);
					InitializeDemoJourney(true);
					CollectibleSelector.Instance.QueueNextCollectible(Collectible.BasketballGiraffe);
					break;

				case 2:
					Journey.Main.DifficultyLevel = 1;
					var s14 = Settings.Instance.GetJourneySettings(Journey.Main.SaveName);
					s14 = s14.SetFurthestLevel(14).SetCurrentLevel(14);
					Journey.Main.UpdateSettings(s14);
					InitializeDemoJourney(true);
					CollectibleSelector.Instance.QueueNextCollectible(Collectible.Lloodle);
					break;

				case 3:
					Journey.Main.DifficultyLevel = 1;
					var s20 = Settings.Instance.GetJourneySettings(Journey.Main.SaveName);
					s20 = s20.SetFurthestLevel(20).SetCurrentLevel(20);
					Journey.Main.UpdateSettings(s20);
					InitializeDemoJourney(true);
					CollectibleSelector.Instance.QueueNextCollectible(Collectible.Pegasus);
					break;

				case 4:
					Journey.Main.DifficultyLevel = 1;
					var s34 = Settings.Instance.GetJourneySettings(Journey.Main.SaveName);
					s34 = s34.SetFurthestLevel(34).SetCurrentLevel(34);
					Journey.Main.UpdateSettings(s34);
					InitializeDemoJourney(true);
					CollectibleSelector.Instance.QueueNextCollectible(Collectible.Phoenix);
					break;
			}

			UpdateView();
		}

		private void AutoPlay_Pressed()
		{
			Settings.Instance.IsAutoPlayEnabled = !Settings.Instance.IsAutoPlayEnabled;
			UpdateView();
		}

		private void Dialogs_Pressed()
		{
			Settings.Instance.IsDialogDisabled = !Settings.Instance.IsDialogDisabled;
			UpdateView();
		}

		private void ResetDaily_Pressed()
		{
			DailyChallenge.Instance.Reset();
			// Daily level 0 paired with deleting the challenge save. CompleteDaily follows the
			// same steps but sets level 4.
			Settings.Instance.DailyLevel = 0;
			SaveManager.Instance.RemoveGame(DailyChallenge.Instance.SaveName);
		}

		private void CompleteDaily_Pressed()
		{
			DailyChallenge.Instance.Reset();
			Settings.Instance.DailyLevel = 4;
			SaveManager.Instance.RemoveGame(DailyChallenge.Instance.SaveName);
		}

		private async Task FurthestLevel_Pressed()
		{
			// The prompt is pre-filled with the current FurthestLevelIndex, written in invariant
			// culture to match the parse below.
			var levelString = await new InputScene(Game).ShowAsync("FURTHEST LEVEL:", Journey.Main.FurthestLevelIndex.ToString(CultureInfo.InvariantCulture), TextInputType.Number, 5);

			// A null or empty answer leaves all settings and saves untouched.
			if (!string.IsNullOrEmpty(levelString))
			{
				var levelNumber = int.Parse(levelString, CultureInfo.InvariantCulture);

				var s = Settings.Instance.GetJourneySettings(Journey.Main.SaveName);
				// The typed number becomes the current level, while the furthest level is set to
				// 0. The journey is then re-initialized and both journey saves are deleted.
				s = s.SetFurthestLevel(0).SetCurrentLevel(levelNumber);
				Journey.Main.UpdateSettings(s);
				Journey.Main.Initialize();
				SaveManager.Instance.RemoveGame(Journey.Main.SaveName);
				SaveManager.Instance.RemoveGame(Journey.Main.ReplaySaveName);


				UpdateView();
			}
		}
		#endregion
	}
}
