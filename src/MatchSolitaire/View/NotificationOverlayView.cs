/*
 * Draws a bottom overlay that slides in and out. When given a message it shows that text with an
 * icon and starts randomly placed sparkle sprites; with no message it shows a help button that
 * opens an online page. Show and Hide animate the translation and change Visible through callbacks
 * passed to the animation, and _isHiding blocks taps during the slide-out. A press that no child
 * handles calls TappedAction, and the owner decides what that does.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using NorreTo.Sharing;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	public sealed class NotificationOverlayView : Control
	{
		private TextBlock _messageTextBlock;
		private Image _icon;
		private TextButton _button;
		/// <summary>
		/// Combined width of the text, icon and padding, at the control's full height, computed in
		/// Measure and used by Arrange to centre the content.
		/// </summary>
		private Size _messageSize;
		private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
		private FastRandom _fastRandom;

		/// <summary>
		/// Height of the band at the bottom of the control where the content is centred vertically.
		/// </summary>
		public readonly int ContentHeight = 140;

		/// <summary>
		/// Set by Hide and cleared by Show; Visible stays true until the slide-out finishes, so
		/// this flag is what stops taps in that window.
		/// </summary>
		private bool _isHiding;

		/// <summary>
		/// Called when a press lands on the overlay and no child handles it.
		/// </summary>
		public Action TappedAction;

		public NotificationOverlayView()
		{
			HitTestVisible = true;
			Visible = false;
		}

		private ThemeManager Theme => ThemeManager.Instance;

		public override void Load()
		{
			base.Load();

			_fastRandom = new FastRandom();

			_messageTextBlock = new TextBlock
			{
				Font = Theme.LargeFont,
				ForegroundColor = Theme.NormalTextColor,
				Origin = Origin.MiddleLeft,
				TextOrigin = Origin.Center,
				LineBreakMode = LocalizableString.LineBreakMode
			};
			AddChild(_messageTextBlock);

			_icon = new Image
			{
				ImageOrigin = Origin.Center,
				Origin = Origin.Center,
			};
			AddChild(_icon);

			_button = new TextButton
			{
				Font = Theme.LargeFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				Text = LocalizableString.Localize("HELP"),
				Caption = LocalizableString.Localize("TIPS AND DEMOS ONLINE"),
				TappedAction = Button_Tapped,
				HitTestVisible = true
			};
			AddChild(_button);

			const int __gleamCount = 20;
			// Twenty sprites are created hidden up front and reused by each Show; Snapshot is
			// called once they have all been added.
			_gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>(0)
			{
				Origin = Origin.Center,
				Enabled = false,
				Visible = false
			};
			AddChild(_gleamOverlaySpriteBatch);
			for (int i = 0; i < __gleamCount; i++)
			{
				var gleam = new GleamSprite
				{
					Origin = Origin.Center,
					IsVisible = false
				};
				_gleamOverlaySpriteBatch.Add(gleam);
			}
			_gleamOverlaySpriteBatch.Snapshot();
		}

		public override void Measure()
		{
			base.Measure();

			_messageTextBlock.Size = new Size(270, _messageTextBlock.Size.Height);
			_icon.Size = new Size(60);
			_button.Size = new Size(280, 70);
			// With the sizes above, the width is 270 + 60 + 30 = 360. The sparkle area is 20
			// narrower and 40 shorter, so 340 wide.
			_messageSize = new Size(_messageTextBlock.Size.Width + _icon.Size.Width + 30, Size.Height);
			_gleamOverlaySpriteBatch.Size = new Size(_messageSize.Width - 20, _messageSize.Height - 40);
		}

		public override void Arrange()
		{
			base.Arrange();

			var overlayBounds = new Rectangle(0, Size.Height - ContentHeight, Size.Width, ContentHeight);
			var center = overlayBounds.Center;
			// Only the horizontal extent is used: the text's right edge sits 18 inside it, and the
			// icon centre sits 10 plus half its width (40) inside the left edge.
			var messageBounds = new Rectangle(center.X - _messageSize.Width / 2, 0, _messageSize.Width, _messageSize.Height);
			_messageTextBlock.Position = new Vector2(messageBounds.Right - _messageTextBlock.Size.Width - 18, center.Y);
			_icon.Position = new Vector2(messageBounds.Left + _icon.Size.Width / 2 + 10, center.Y);
			_gleamOverlaySpriteBatch.Position = center.ToVector2();
			_button.Position = new Vector2(messageBounds.Left + messageBounds.Width / 2, center.Y + 5);

			// After a layout pass while shown, the running animation is stopped and the
			// translation is snapped to the value Show animates to, so the overlay lands in place
			// at the new size.
			if (Visible)
			{
				StopAnimation();
				Translation = new Vector2(0, Size.Height);
			}
		}

		public void Show(string message = null, TextureAsset icon = null)
		{
			_isHiding = false;
			ApplyTheme();

            _messageTextBlock.Text = message;
			_icon.Source = icon;
			// The slide is 250 ms with a cubic ease, and Visible is set by the callback rather
			// than immediately.
			TranslateToDelta(new Vector2(0, Size.Height), TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () => { Visible = true; }, null, new CubicEase());

			// Without a message the overlay acts as a help prompt: the button is shown and the
			// sparkles are not started.
			if (message == null)
			{
				_button.Visible = true;
				return;
			}

			_button.Visible = false;
			_gleamOverlaySpriteBatch.Enabled = true;
			_gleamOverlaySpriteBatch.Visible = true;
			// Each sprite calls InitializeGleam to get a random position and scale when it
			// sparkles.
			foreach (var gleam in _gleamOverlaySpriteBatch)
			{
				gleam.StartSparkle(InitializeGleam);
			}
		}

		private void ApplyTheme()
		{
			BackgroundColor = Color.FromNonPremultiplied(31, 8, 65, 224);
			_button.ForegroundColor = Theme.NormalTextColor;
			_button.BorderWidth = 1;
		}

		public void Hide()
		{
			_isHiding = true;
			// Visible is cleared by the animation callback after the slide, but the sparkles are
			// disabled and hidden at once.
			TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, () => { Visible = false; }, new CubicEase());
			_gleamOverlaySpriteBatch.Enabled = false;
			_gleamOverlaySpriteBatch.Visible = false;
		}

		private void Button_Tapped()
		{
			Hide();
			// The address goes through localization, so each language can map it to its own page.
			UriNavigator.NavigateToUrl(LocalizableString.Localize("https://matchsolitaire.com/help/en/"));
		}

		private void InitializeGleam(GleamSprite gleam)
		{
			var bounds = _gleamOverlaySpriteBatch.Bounds;
			// Positions are random within the sparkle area's bounds and the scale is random
			// between 1 and 2, so each sparkle looks different.
			gleam.Position = new Vector2(_fastRandom.Next(0, bounds.Width), _fastRandom.Next(0, bounds.Height));
			gleam.Scale = new Vector2(_fastRandom.NextSingle(1, 2));
		}

		// Hides the control on tap
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			var handled = base.HandlePointerEvent(e);
			// Children handle the press first. Only the start of a press counts, and only while
			// the overlay is shown and not sliding out; it is then consumed even if TappedAction
			// is null.
			if (!handled && e.State == PointerEventState.Began && Visible && !_isHiding)
			{
				TappedAction?.Invoke();
				handled = true;
			}

			return handled;
		}
	}
}
