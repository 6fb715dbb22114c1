/*
 * A developer menu of toggles for developer mode, the collectible debug unlock, the touch-point
 * overlay and server sync, plus a button that clears hint flags. Each toggle handler flips its
 * flag and calls UpdateView, which reads the flags back into the button captions.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class DeveloperModeScene : MenuScene<bool>
	{
		private TextButton _developerModeButton;
		private TextButton _collectiblesButton;
		private TextButton _touchPointsButton;
		private TextButton _syncModeButton;

		#region Initialization

		public DeveloperModeScene(GameBase game)
			: base(game)
		{
		}

		public override void Load()
		{
			base.Load();

			_developerModeButton = AddButton("DEVELOPER MODE", string.Empty, null, DeveloperMode_Pressed);
			_collectiblesButton = AddButton("COLLECTIBLES", string.Empty, null, Collectibles_Pressed);
			_touchPointsButton = AddButton("TOUCH POINTS", string.Empty, null, TouchPoints_Pressed);
			_syncModeButton = AddButton("SERVER SYNC", string.Empty, null, SyncMode_Pressed);
			AddButton("RESET HINTS", null, null, ResetHints_Pressed);
		}
		#endregion

		#region Update

		protected override void UpdateView()
		{
			base.UpdateView();

			// Captions are rebuilt from live state on every refresh, so a change made elsewhere
			// shows on the next UpdateView.
			_collectiblesButton.Caption = (Collectible.IsDebugModeEnabled ? "UNLOCKED" : "LOCKED");
			_touchPointsButton.Caption = (GameMain.GameInstance.TouchPoints.Enabled ? "ENABLED" : "DISABLED");
			_developerModeButton.Caption = (Settings.Instance.IsDeveloperModeEnabled ? "ENABLED" : "DISABLED");
			// Inverted on purpose: IsGameClientDisabled being true shows "DISABLED".
			_syncModeButton.Caption = (Settings.Instance.IsGameClientDisabled ? "DISABLED" : "ENABLED");
		}

		private void Collectibles_Pressed()
		{
			Collectible.IsDebugModeEnabled = !Collectible.IsDebugModeEnabled;
			UpdateView();
		}

		private void TouchPoints_Pressed()
		{
			// The overlay's Enabled state decides the action. Showing it passes the current
			// theme's touch-point texture.
			if (GameMain.GameInstance.TouchPoints.Enabled)
			{
				GameMain.GameInstance.TouchPoints.Hide();
			}

			else
			{
				GameMain.GameInstance.TouchPoints.Show(ThemeManager.Instance.TouchPointTexture);
			}

			UpdateView();
		}

		private void DeveloperMode_Pressed()
		{
			Settings.Instance.IsDeveloperModeEnabled = !Settings.Instance.IsDeveloperModeEnabled;
			UpdateView();
		}

		private void SyncMode_Pressed()
		{
			Settings.Instance.IsGameClientDisabled = !Settings.Instance.IsGameClientDisabled;
			UpdateView();
		}

		private void ResetHints_Pressed()
		{
			// No caption depends on hint flags, so no view refresh follows.
			HintFlags.ClearAll();
		}
		#endregion
	}
}
