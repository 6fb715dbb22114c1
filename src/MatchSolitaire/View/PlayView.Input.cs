/*
 * Handles per-frame updating, drawing and all pointer input for the play area of a match-and-move
 * card game. Update animates the board, emits sparkles under falling cards, and fires a long press
 * once a held touch passes its timestamp. HandlePointerEvent runs a Began/Moved/Ended state
 * machine over the shared _selectionInfo: Began hit-tests and selects, Moved starts or tracks a
 * drag, and Ended matches, drops or clears. The hit-test helpers map a point to a stack by nearest
 * horizontal centre. Select, ExpandSelection and Drop change the selected stacks and then call
 * UpdateHighlighter to restore card highlights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

using NorreTo.Game;
using NorreTo.Game.Controls;

using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed partial class PlayView : Control
	{
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// The timer is advanced first so that callbacks scheduled through _gameTimer.Delay,
			// such as the staggered drop sounds, run in the same frame as the other animations.
			_gameTimer.Update(gameTime);
			_layoutSpriteBatch.Update(gameTime);
			_cardFallView.Update(gameTime);
			foreach (var cardView in _cardSpriteBatch)
			{
				// Emission from falling cards is gated by comparing a random draw against a fixed
				// threshold, and each particle is offset from the card by a small random jitter.
				if (cardView.IsVisible && cardView.IsFalling && _fastRandom.Next() <= 858993458)
				{
					_cardParticleEmitter.EmitSparkle(cardView.Position + cardView.Translation + new Vector2(_fastRandom.Next(-5, 6), _fastRandom.Next(-5, 6)), Color.White);
					_cardParticleEmitter.EmitStar(cardView.Position + cardView.Translation + new Vector2(_fastRandom.Next(-5, 6), _fastRandom.Next(-5, 6)), Color.White);
				}
			}
			foreach (var collectible in _collectibleSprites)
			{
				if (collectible.IsVisible && collectible.IsFalling)
				{
					// The jitter radius is a quarter of the collectible's size, so larger
					// collectibles scatter sparkles over a wider area; for a width of 80 the X
					// offset is drawn from around -20 to 20.
					var radius = new Size(collectible.Size.Width / 4, collectible.Size.Height / 4);
					_cardParticleEmitter.EmitSparkle(collectible.Position + collectible.Translation + new Vector2(_fastRandom.Next(-radius.Width, radius.Width), _fastRandom.Next(-radius.Height, radius.Height)), Color.White);
				}
			}
			// Long presses are polled here because a finger held still sends no pointer events.
			// OnLongPress sets DidLongPress and clears CanTap, so it fires at most once per touch.
			if (_selectionInfo != null && _selectionInfo.IsTouchInProgress && !_selectionInfo.DidLongPress && _selectionInfo.CanTap)
			{
				if (!_disableLongPress && DateTime.UtcNow >= _selectionInfo.LongPressTimestamp)
				{
					OnLongPress();
				}
			}
		}

		/// <summary>
		/// A long press on the top card of a playing stack locks that stack as the move source.
		/// Later taps on other stacks then drop onto them through the LockedStack branches of
		/// HandlePointerEvent. On a free cell it marks movable cards and plays the move-hint
		/// animation without empty-stack targets.
		/// </summary>
		private void OnLongPress()
		{
			_selectionInfo.DidLongPress = true;
			_selectionInfo.CanTap = false;
			if (_selectionInfo.StackView.Stack.StackType == CardStackType.Playing && _selectionInfo.IsTopCard)
			{
				ClearSelection(true);
				_highlighterCardView = null;
				UpdateHighlighter();
				HighlightSequence(_selectionInfo.StackView);
				SelectStack(_selectionInfo.StackView, true);
				// LockedStack outlives this touch: Began keeps it and uses it to turn the next tap
				// elsewhere into a drop target.
				_selectionInfo.LockedStack = _selectionInfo.StackView;
				ShowAvailableMoves();
			}
			else if (_selectionInfo.StackView.Stack.StackType == CardStackType.Freecell)
			{
				UpdateMovableCards(true);
				UpdateHighlighter();
				StartAvailableMovesAnimation(false);
			}
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			// The falling-card view is drawn after the layout so falling cards appear above the
			// board.
			_layoutSpriteBatch.Draw(context, gameTime);
			_cardFallView.Draw(context, gameTime);
		}

		public override bool HitTest(Vector2 point)
		{
			// Claiming every point makes this control receive all pointer events over its area.
			// Whether a point hits a card is decided later by TryHitTestCards.
			return true;
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			if (!Enabled)
				return false;

			bool handled = false;
			SelectionInfo selectionInfo = _selectionInfo;
			// Child controls get the event only while no touch is tracked, so an ongoing card
			// gesture cannot be taken over by them.
			if (!selectionInfo.IsTouchInProgress)
			{
				handled = base.HandlePointerEvent(e);
			}
			if (!handled)
			{
				if (e.State == PointerEventState.Began)
				{
					// A second finger landing during an active touch is ignored; a lone pointer
					// always starts a fresh gesture.
					if (!selectionInfo.IsTouchInProgress || !e.IsMultitouch)
					{
						ClearHints();
						if (selectionInfo.CardView != null && selectionInfo.CardView.IsDragging)
							selectionInfo.CardView.IsDragging = false;
						Vector2 point = e.GetPosition(this);
						selectionInfo.StackView = null;
						selectionInfo.CardView = null;
						selectionInfo.CanTap = false;
						selectionInfo.CanDrag = false;
						selectionInfo.IsDragging = false;
						selectionInfo.DragOrigin = point;
						selectionInfo.DidSelect = false;
						selectionInfo.DidMatch = false;
						selectionInfo.IsTouchInProgress = false;
						selectionInfo.IsStationary = true;
						selectionInfo.IsTopCard = false;
						selectionInfo.DidLongPress = false;
						// MaxValue turns off the long-press check in Update until a branch below
						// sets a real deadline.
						selectionInfo.LongPressTimestamp = DateTime.MaxValue;
						if (_dropTargetCardView != null)
						{
							_dropTargetCardView.IsDropTarget = false;
							_dropTargetCardView = null;
						}
						if (_dropTargetStackView != null)
						{
							_dropTargetStackView.IsDropTarget = false;
							_dropTargetStackView = null;
						}
						if (TryHitTestCards(point, out CardStackView cardStackView, out CardView cardView))
						{
							selectionInfo.StackView = cardStackView;
							selectionInfo.CardView = cardView;
							// While a power-up is active a touch only records whether the top card
							// was hit; the power-up target is applied on release.
							if (_activePowerUp != PowerUp.None)
							{
								if (cardStackView != null && cardView != null && cardView == cardStackView.TopCardView)
									selectionInfo.IsTopCard = true;
								handled = true;
							}
							else if (cardStackView == _stockStackView)
							{
								Deal();
								handled = true;
							}
							else if (selectionInfo.LockedStack != null && selectionInfo.LockedStack != cardStackView && e.PointerButton != PointerButton.Right)
							{
								if (cardStackView != null && cardView != null && cardView == cardStackView.TopCardView)
								{
									selectionInfo.IsTopCard = true;
									selectionInfo.CanDrag = !_disableDrag && !cardView.IsLockedInPlace;
									// The touch point is clamped into the card's rectangle so the
									// offsets stay within the card. Example: card at X 100, width
									// 80, touch at X 190 clamps to 180, giving DragOffset.X = -80.
									Vector2 position = new Vector2(MathHelper.Clamp(point.X, cardView.Position.X, cardView.Position.X + _cardSize.Width), MathHelper.Clamp(point.Y, cardView.Position.Y, cardView.Position.Y + _cardSize.Height));
									selectionInfo.DragOffset = cardView.Position - position;
									selectionInfo.DropOffset = cardView.Center - position;
									selectionInfo.LongPressTimestamp = DateTime.UtcNow.Add(LongPressDelay);
									selectionInfo.CanTap = true;
								}
								handled = true;
							}
							else if (cardStackView != null && cardView != null)
							{
								if (cardView == cardStackView.TopCardView && !cardView.IsFaceDown)
								{
									selectionInfo.IsTopCard = true;
									// Select returns true when the selection was started or
									// extended. That result becomes DidSelect, which makes release
									// expand the selection.
									if (Select(cardStackView))
									{
										selectionInfo.DidSelect = true;
									}
									selectionInfo.CanTap = true;
									selectionInfo.CanDrag = !_disableDrag && !cardView.IsLockedInPlace;
									Vector2 position = new Vector2(MathHelper.Clamp(point.X, cardView.Position.X, cardView.Position.X + _cardSize.Width), MathHelper.Clamp(point.Y, cardView.Position.Y, cardView.Position.Y + _cardSize.Height));
									selectionInfo.DragOffset = cardView.Position - position;
									selectionInfo.DropOffset = cardView.Center - position;
									selectionInfo.LongPressTimestamp = DateTime.UtcNow.Add(LongPressDelay);
									if (cardStackView != selectionInfo.LockedStack)
									{
										_highlighterCardView = cardView;
										UpdateHighlighter();
									}
									ShowAvailableMoves();
									// The card is still selected and highlighted when it cannot
									// move; OnUnmovableCardTouched only adds feedback.
									if (!cardView.IsMovable)
									{
										OnUnmovableCardTouched();
									}
									// A right click acts as an immediate long press, skipping the
									// LongPressDelay wait.
									if (e.PointerButton == PointerButton.Right)
									{
										OnLongPress();
									}
									handled = true;
								}
								else
								{
									handled = true;
								}
							}
							else if (cardStackView != null)
							{
								if (e.PointerButton == PointerButton.Right && cardStackView.Stack.StackType == CardStackType.Freecell)
								{
									OnLongPress();
								}
								else
								{
									selectionInfo.CanTap = true;
									selectionInfo.LongPressTimestamp = DateTime.UtcNow.Add(LongPressDelay);
									ClearSelection();
									_highlighterCardView = null;
									UpdateHighlighter();
								}
								handled = true;
							}
						}
						// Only a handled Began starts tracking; PointerId ties later Moved and
						// Ended events to this pointer.
						if (handled)
						{
							selectionInfo.PointerId = e.PointerId;
							selectionInfo.IsTouchInProgress = true;
						}
						else
						{
							ClearSelection();
							UpdateHighlighter();
						}
					}
				}
				else if (e.State == PointerEventState.Moved && !e.IsHovering && e.PointerId == selectionInfo.PointerId)
				{
					Vector2 position = e.GetPosition(this);
					if (selectionInfo.IsDragging)
						ConstrainToDragBounds(ref position, selectionInfo.DragOffset);
					if (_activePowerUp == PowerUp.None)
					{
						if (selectionInfo.IsDragging)
						{
							selectionInfo.CardView.Position = position + selectionInfo.DragOffset;
							var dropPosition = position + selectionInfo.DropOffset;
							if (_dropTargetCardView != null)
							{
								_dropTargetCardView.IsDropTarget = false;
								_dropTargetCardView = null;
							}
							if (_dropTargetStackView != null)
							{
								_dropTargetStackView.IsDropTarget = false;
								_dropTargetStackView = null;
							}
							// Drop targets are cleared and re-resolved on every move, so exactly
							// one card or stack is marked as a drop target at a time.
							if (TryDropHitTestStack(selectionInfo, dropPosition, out CardStackView toStackView))
							{
								// Dropping onto a stack with cards highlights its top card; an
								// empty stack, or the source stack itself, is highlighted as a
								// whole.
								if (toStackView.TopCardView != null && toStackView != selectionInfo.StackView)
								{
									_dropTargetCardView = toStackView.TopCardView;
									_dropTargetCardView.IsDropTarget = true;
								}
								else
								{
									_dropTargetStackView = toStackView;
									_dropTargetStackView.IsDropTarget = true;
								}
							}
						}
						else
						{
							if (selectionInfo.IsStationary)
							{
								// A touch counts as moved once it leaves a 15-pixel box around
								// DragOrigin on either axis, and it never becomes stationary
								// again.
								if (Math.Abs(position.X - selectionInfo.DragOrigin.X) > 15 || Math.Abs(position.Y - selectionInfo.DragOrigin.Y) > 15)
								{
									selectionInfo.IsStationary = false;
								}
							}
							if (selectionInfo.CanDrag)
							{
								if (!selectionInfo.IsStationary)
								{
									selectionInfo.CardView.IsDragging = true;
									// SortOrder 200 is assigned to the dragged card for as long as
									// the drag lasts.
									selectionInfo.CardView.SortOrder = 200;
									selectionInfo.CanTap = false;
									selectionInfo.IsDragging = true;
									// Dragging a card from a stack other than the locked one drops
									// the lock's selection and makes the dragged stack the
									// selection instead.
									if (selectionInfo.LockedStack != null && selectionInfo.StackView != selectionInfo.LockedStack)
									{
										ClearSelection();
										AddSelection(selectionInfo.StackView);
										_highlighterCardView = selectionInfo.CardView;
										UpdateHighlighter();
										ShowAvailableMoves();
									}
								}
							}
							else if (selectionInfo.CanTap)
							{
								// A touch that may only tap, such as on a face-down card, is
								// cancelled as a tap once it moves.
								if (!selectionInfo.IsStationary)
									selectionInfo.CanTap = false;
							}
							else if (!selectionInfo.IsStationary)
							{
								// With neither tap nor drag allowed, for example on a covered
								// card, sliding the finger scrubs the highlight across cards of
								// the originally touched stack only.
								CardView cardView = null;
								if (TryHitTestCards(position, out CardStackView cardStackView, out CardView hitCardView))
								{
									if (hitCardView != null && cardStackView.Stack.StackType != CardStackType.Stock && cardStackView == selectionInfo.StackView)
									{
										cardView = hitCardView;
									}
								}
								if (_highlighterCardView != cardView)
								{
									_highlighterCardView = cardView;
									UpdateHighlighter();
									if (!_isInTutorial)
									{
										// Move indicators are shown only when the scrubbed card is
										// the top card, since only it can move.
										if (cardView != null && cardView == cardStackView.TopCardView)
										{
											foreach (var stackView in _playStackViews)
											{
												bool visible = (stackView.Stack.Count > 0);
												if (visible)
													visible = _game.CanMove(cardStackView.Stack, stackView.Stack);
												_moveIndicatorViews[stackView.Stack.Index].IsVisible = visible;
											}
										}
										else
										{
											foreach (var moveIndicatorView in _moveIndicatorViews)
												moveIndicatorView.IsVisible = false;
										}
									}
								}
							}
						}
					}
					handled = true;
				}
				else if (e.State == PointerEventState.Ended && e.PointerId == selectionInfo.PointerId)
				{
					Vector2 position = e.GetPosition(this);
					if (selectionInfo.IsDragging)
						ConstrainToDragBounds(ref position, selectionInfo.DragOffset);
					selectionInfo.CanDrag = false;
					// A power-up applies only when the touch began on a face-up top card.
					if (_activePowerUp != PowerUp.None)
					{
						if (selectionInfo.IsTopCard && !selectionInfo.CardView.IsFaceDown)
							OnPowerUpTargetSelected();
					}
					else if (selectionInfo.LockedStack != null)
					{
						var dropPosition = position + selectionInfo.DropOffset;
						// testMove is false here, so a drop back onto the locked stack itself is
						// still found and handled as a tap on that stack.
						if (TryDropHitTestStack(selectionInfo, dropPosition, out CardStackView toStackView, false))
						{
							CardStackView fromStackView = selectionInfo.LockedStack;
							if (toStackView != fromStackView)
							{
								if (selectionInfo.IsDragging)
								{
									// The number of cards to move is the leading run of
									// highlighted card views in the locked stack's enumeration
									// order.
									int count = 0;
									foreach (var cardView in fromStackView.CardViews)
									{
										if (!cardView.IsHighlighted)
											break;
										++count;
									}
									int i = 0;
									// Cards are moved one at a time while the game allows it.
									// After a drop into a free cell, the target is re-resolved so
									// the next card goes to the nearest free cell that can still
									// accept one; the loop stops if none is left.
									while (i < count && _game.CanMove(fromStackView.Stack, toStackView.Stack))
									{
										if (!Drop(fromStackView, toStackView, false))
											break;
										i++;
										if (toStackView.Stack.StackType == CardStackType.Freecell && !TryDropHitTestStack(selectionInfo, dropPosition, out toStackView, false))
											break;
									}
									if (i > 0)
									{
										TimeSpan delay = TimeSpan.Zero;
										TimeSpan interval;
										// Drop sounds are spread over about 200 ms and capped at
										// six. Example: 4 moves play at 0, 50, 100 and 150 ms; 9
										// moves play 6 sounds 40 ms apart.
										if (i > 6)
										{
											i = 6;
											interval = TimeSpan.FromMilliseconds(40);
										}
										else
											interval = TimeSpan.FromMilliseconds(200.0 / i);
										while (i > 0)
										{
											_gameTimer.Delay(delay, () =>
											{
												SoundService.Instance.Play(Theme.CardDropSound);
											});
											delay += interval;
											--i;
										}
									}
									ClearSelection(true);
									UpdateHighlighter();
									selectionInfo.IsDragging = false;
									if (selectionInfo.CardView != null)
										selectionInfo.CardView.IsDragging = false;
									selectionInfo.CardView = null;
									selectionInfo.StackView = null;
								}
								else if (Drop(fromStackView, toStackView) && fromStackView.Stack.Count > 0)
								{
									SelectStack(fromStackView, true);
									selectionInfo.LockedStack = fromStackView;
									selectionInfo.StackView = fromStackView;
									selectionInfo.CardView = fromStackView.TopCardView;
									HighlightSequence(fromStackView);
									ShowAvailableMoves();
								}
							}
							else
							{
								// Tapping the locked stack itself cancels the lock when the touch
								// stayed a tap.
								if (selectionInfo.CanTap)
								{
									ClearSelection();
									UpdateHighlighter();
								}

								selectionInfo.IsDragging = false;
								if (selectionInfo.CardView != null)
									selectionInfo.CardView.IsDragging = false;
								selectionInfo.CardView = null;
								selectionInfo.StackView = null;
							}
						}
						else
						{
							ClearSelection();
							UpdateHighlighter();
							selectionInfo.IsDragging = false;
							if (selectionInfo.CardView != null)
								selectionInfo.CardView.IsDragging = false;
							selectionInfo.CardView = null;
							selectionInfo.StackView = null;
						}
					}
					else if (selectionInfo.CanTap)
					{
						// DidMatch was set by Select during Began, so the match is only carried
						// out when the finger lifts.
						if (selectionInfo.DidMatch)
						{
							MatchSelection();
							_highlighterCardView = null;
							UpdateHighlighter();
							OnMatchComplete();
						}
						else if (selectionInfo.DidSelect)
						{
							ExpandSelection();
							_highlighterCardView = selectionInfo.CardView;
							UpdateHighlighter();
							OnCardTapped(selectionInfo);
						}
						else
						{
							ClearSelection();
							UpdateHighlighter();
						}
						selectionInfo.CanTap = false;
						selectionInfo.DidMatch = false;
						selectionInfo.CardView = null;
						selectionInfo.StackView = null;
					}
					else if (selectionInfo.IsDragging)
					{
						var dropPosition = position + selectionInfo.DropOffset;
						// A drop back onto the source stack counts as success, so the card snaps
						// back without invalid-drop feedback.
						var succeeded = TryDropHitTestStack(selectionInfo, dropPosition, out CardStackView toStackView);
						if (succeeded)
						{
							if (selectionInfo.StackView != toStackView)
							{
								succeeded = Drop(selectionInfo.StackView, toStackView);
							}
							else
								succeeded = true;
						}
						if (!succeeded)
						{
							ClearSelection();
							UpdateHighlighter();
							// Invalid-drop feedback is given only if the release point lies over
							// some stack.
							if (TryHitTestStack(dropPosition, out CardStackView hitStackView))
							{
								OnInvalidDrop(selectionInfo.StackView, hitStackView);
							}
						}
						selectionInfo.IsDragging = false;
						if (selectionInfo.CardView != null)
						{
							selectionInfo.CardView.IsDragging = false;
							OnCardDragged(selectionInfo);
						}
						// CardView is cleared here, so the shared OnCardDragged call after this
						// chain does not fire a second time for the same drag.
						selectionInfo.CardView = null;
						selectionInfo.StackView = null;
					}
					else if (_disableDrag)
					{
						ClearSelection();
						UpdateHighlighter();
					}
					else if (selectionInfo.DidLongPress)
					{
						// After a long press the temporary selection is kept only if the touch had
						// also selected a card; the movable-card marks and animation end in every
						// case.
						if (!selectionInfo.DidSelect)
							ClearSelection();
						StopAvailableMovesAnimation();
						_highlighterCardView = null;
						UpdateHighlighter();
						UpdateMovableCards(false);
					}
					else if (!selectionInfo.IsTopCard && selectionInfo.StackView != null && selectionInfo.StackView.Stack.StackType == CardStackType.Playing)
					{
						var fromStackView = selectionInfo.StackView;
						var cardView = selectionInfo.CardView;
						if (cardView != null && fromStackView != null)
						{
							if (selectionInfo.IsStationary)
							{
								// A stationary tap on a covered card toggles the highlight of
								// matching cards.
								OnCoveredCardTouched(cardView);
								if (cardView.IsHighlighted)
								{
									_highlighterCardView = null;
								}
								else
								{
									_highlighterCardView = cardView;
								}
							}
							else
							{
								var dropPosition = position + selectionInfo.DropOffset;
								if (TryHitTestStack(dropPosition, out CardStackView toStackView))
								{
									if (selectionInfo.StackView != toStackView)
										OnCoveredCardDragged(cardView);
								}
								_highlighterCardView = null;
							}
							UpdateHighlighter();
						}
					}
					else
					{
						ClearSelection();
						_highlighterCardView = null;
						UpdateHighlighter();
					}
					// This notification fires for any touch that moved with a card still recorded,
					// in branches that left CardView set.
					if (selectionInfo.CardView != null && !selectionInfo.IsStationary)
					{
						OnCardDragged(selectionInfo);
					}
					if (_dropTargetCardView != null)
					{
						_dropTargetCardView.IsDropTarget = false;
						_dropTargetCardView = null;
					}
					if (_dropTargetStackView != null)
					{
						_dropTargetStackView.IsDropTarget = false;
						_dropTargetStackView = null;
					}
					// Resetting PointerId to -1 means no later Moved or Ended event matches until
					// a new touch begins.
					selectionInfo.IsTouchInProgress = false;
					selectionInfo.PointerId = -1;
					UpdateTutorialState();
				}
			}
			return handled;
		}

		/// <summary>
		/// Lets the dragged card overshoot the drag boundary by only one eighth of the pointer's
		/// overshoot. Example: boundary top 100 and card top computed as 60: the 40-pixel overshoot
		/// shrinks to 5, so the card's top sits at 95.
		/// </summary>
		private void ConstrainToDragBounds(ref Vector2 position, Vector2 dragOffset)
		{
			var dragPosition = position + dragOffset;
			if (dragPosition.Y < _dragBoundary.Top)
			{
				position.Y = _dragBoundary.Top - dragOffset.Y - (_dragBoundary.Top - dragPosition.Y) / 8;
			}
			else if (dragPosition.Y > _dragBoundary.Bottom)
			{
				position.Y = _dragBoundary.Bottom - dragOffset.Y + (dragPosition.Y - _dragBoundary.Bottom) / 8;
			}

			if (dragPosition.X < _dragBoundary.Left)
			{
				position.X = _dragBoundary.Left - dragOffset.X - (_dragBoundary.Left - dragPosition.X) / 8;
			}
			else if (dragPosition.X > _dragBoundary.Right)
			{
				position.X = _dragBoundary.Right - dragOffset.X + (dragPosition.X - _dragBoundary.Right) / 8;
			}
		}

		/// <summary>
		/// Resolves the drop target from the point's vertical band and the nearest horizontal stack
		/// centre. The source is the locked stack if there is one, otherwise the touched stack.
		/// </summary>
		private bool TryDropHitTestStack(SelectionInfo selectionInfo, Vector2 toPosition, out CardStackView toStackView, bool testMove = true)
		{
			toStackView = null;
			var fromStackView = selectionInfo.LockedStack ?? selectionInfo.StackView;
			// At or below the top of the free-cell band, only free cells are candidates.
			if (toPosition.Y >= _freeCellBounds.Top)
			{
				// When moving out of a free cell, the nearest free cell is taken whether or not it
				// accepts the card; the final testMove check decides.
				if (fromStackView.Stack.StackType == CardStackType.Freecell)
				{
					float minDistance = float.MaxValue;
					foreach (var freeCellView in _freeCellViews)
					{
						var distance = Math.Abs(freeCellView.Position.X + freeCellView.Size.Width / 2 - toPosition.X);
						if (distance < minDistance)
						{
							minDistance = distance;
							toStackView = freeCellView;
						}
					}
				}
				else
				{
					float minDistance = float.MaxValue;
					foreach (var freeCellView in _freeCellViews)
					{
						var distance = Math.Abs(freeCellView.Position.X + freeCellView.Size.Width / 2 - toPosition.X);
						if (distance < minDistance)
						{
							// The source stack is always a candidate, so releasing over it
							// resolves to it rather than a farther stack.
							if (freeCellView == fromStackView || _game.CanMove(fromStackView.Stack, freeCellView.Stack))
							{
								minDistance = distance;
								toStackView = freeCellView;
							}
						}
					}
				}
			}
			else
			{
				// Above the band, a play stack counts only if its centre lies within one stack
				// width of the point. Example: width 80 with centres at 40 and 120 and a drop at X
				// 95 gives distances 55 and 25, so the second stack wins.
				float minDistance = _playStackViews[0].Size.Width;
				foreach (var playStackView in _playStackViews)
				{
					var distance = Math.Abs(playStackView.Position.X + playStackView.Size.Width / 2 - toPosition.X);
					if (distance < minDistance)
					{
						if (playStackView == fromStackView || _game.CanMove(fromStackView.Stack, playStackView.Stack))
						{
							minDistance = distance;
							toStackView = playStackView;
						}
					}
				}
			}
			if (toStackView != null && !toStackView.IsVisible)
				toStackView = null;
			// With testMove false, success only means a visible stack was found, and the source
			// itself can be returned.
			var succeeded = (toStackView != null && (!testMove || _game.CanMove(fromStackView.Stack, toStackView.Stack)));
			return succeeded;
		}

		/// <summary>
		/// Applies TryDropHitTestStack, then picks the first card view in the target's enumeration
		/// order whose top edge is at or above the point. cardView stays null when no card
		/// qualifies, even on success.
		/// </summary>
		private bool TryDropHitTestCards(SelectionInfo selectionInfo, Vector2 toPosition, out CardStackView toStackView, out CardView cardView)
		{
			cardView = null;
			var succeeded = TryDropHitTestStack(selectionInfo, toPosition, out toStackView);
			if (succeeded)
			{
				foreach (var toCardView in toStackView.CardViews)
				{
					if (toPosition.Y >= toCardView.Position.Y)
					{
						cardView = toCardView;
						break;
					}
				}
			}
			return succeeded;
		}

		private bool TryHitTestStack(Vector2 position, out CardStackView stackView)
		{
			// The stock is tested first by its full bounds, so it takes priority over any column
			// beneath it.
			if (_stockStackView.IsVisible)
			{
				if (_stockStackView.Bounds.Contains(position))
				{
					stackView = _stockStackView;
					return true;
				}
			}


			bool succeeded = false;
			stackView = null;
			// The nearest play stack is found by horizontal centre within one stack width, as in
			// TryDropHitTestStack but with no move check.
			float minDistance = _playStackViews[0].Size.Width;
			foreach (var playStackView in _playStackViews)
			{
				var distance = Math.Abs(playStackView.Position.X + playStackView.Size.Width / 2 - position.X);
				if (distance < minDistance)
				{
					minDistance = distance;
					stackView = playStackView;
				}
			}
			if (stackView != null)
			{
				succeeded = true;
				// A point in the free-cell band maps to the free cell whose index equals the
				// chosen column's index, so _freeCellViews must line up with the columns. Points
				// below that band hit nothing.
				if (position.Y >= _freeCellBounds.Top)
				{
					if (position.Y <= _freeCellBounds.Bottom)
					{
						stackView = _freeCellViews[stackView.Stack.Index];
					}
					else
					{
						stackView = null;
						succeeded = false;
					}
				}
			}
			if (stackView != null && !stackView.IsVisible)
			{
				stackView = null;
				succeeded = false;
			}
			return succeeded;
		}

		private bool TryHitTestCards(Vector2 position, out CardStackView stackView, out CardView cardView)
		{
			cardView = null;
			bool succeeded = TryHitTestStack(position, out stackView);
			if (succeeded)
			{
				// Free cells hold one visible card, so any point on them selects the top card.
				if (stackView.Stack.StackType == CardStackType.Freecell)
				{
					cardView = stackView.TopCardView;
				}
				else
				{
					// The first card view whose top edge is at or above the point is taken; for
					// overlapping cards this picks the visible one only when CardViews yields the
					// frontmost cards first.
					foreach (var cardView0 in stackView.CardViews)
					{
						if (position.Y >= cardView0.Position.Y)
						{
							cardView = cardView0;
							break;
						}
					}
				}
			}
			// A disabled card is dropped from the result, but the stack hit still succeeds and the
			// caller sees a stack with no card.
			if (cardView != null && !cardView.IsEnabled)
				cardView = null;
			return succeeded;
		}

		/// <summary>
		/// Updates the selected stacks for a touch on a stack's top card. It returns true when the
		/// selection was restarted or grew but is still incomplete, and sets DidMatch when the
		/// touch should finish a match. Example with MatchSize 2: tapping A selects it and returns
		/// true; tapping a matching B fills the selection and sets DidMatch.
		/// </summary>
		private bool Select(CardStackView selectedStackView)
		{
			bool reset = false;
			if (_selectedStackViews.Count == _game.MatchSize)
			{
				bool foundDuplicate = false;
				foreach (var toStackView in _selectedStackViews)
				{
					if (toStackView == selectedStackView)
					{
						foundDuplicate = true;
						break;
					}
				}
				// With a full selection, touching one of its stacks confirms the match, while
				// touching any other stack starts a new selection from it.
				if (foundDuplicate)
				{
					_selectionInfo.DidMatch = true;
				}
				else
				{
					ClearSelection();
					AddSelection(selectedStackView);
					reset = true;
				}
			}
			else if (_selectedStackViews.Count > 0)
			{
				bool didTouchNewCard = true;
				foreach (var toStackView in _selectedStackViews)
				{
					if (toStackView == selectedStackView)
					{
						didTouchNewCard = false;
						break;
					}
				}
				if (didTouchNewCard)
				{
					var topCardView = selectedStackView.TopCardView;
					// A new card is compared only with the first selected top card. A mismatch
					// restarts the selection from the new stack.
					if (Matches(topCardView, _selectedStackViews[0].TopCardView))
					{
						AddSelection(selectedStackView);
						if (_selectedStackViews.Count == _game.MatchSize)
						{
							_selectionInfo.DidMatch = true;
						}
						else
						{
							reset = true;
						}
					}
					else
					{
						ClearSelection();
						AddSelection(selectedStackView);
						reset = true;
					}
				}
				else
				{
					// Retapping an already selected stack uses the expanded set from
					// ExpandSelection. Exactly MatchSize candidates form the match, more is
					// ambiguous, and fewer only refreshes highlights.
					if (_expandedStackViews.Count == _game.MatchSize)
					{
						_selectedStackViews.Clear();
						foreach (var stackView in _expandedStackViews)
						{
							_selectedStackViews.Add(stackView);
						}
						_expandedStackViews.Clear();
						_selectionInfo.DidMatch = true;
					}
					else if (_expandedStackViews.Count > _game.MatchSize)
					{
						ShowFeedbackHint(
							LocalizableString.Localize("AMBIGUOUS MATCH!") + "\r\n" +
							LocalizableString.Localize("TAP THE CARDS ONE AT A TIME TO COLLECT"),
							default(Vector2)
						);
					}
					else
					{
						UpdateHighlighter();
					}
				}
			}
			else
			{
				AddSelection(selectedStackView);
				reset = true;
			}
			return reset;
		}

		/// <summary>
		/// Collects every active stack whose top card matches the first selected stack's top card,
		/// counting that stack itself. Candidates are stored and vibrated only when there are at
		/// least MatchSize of them, which Select later uses on a retap.
		/// </summary>
		private void ExpandSelection()
		{
			if (_selectedStackViews.Count == 0)
				return;
			var topCardView = _selectedStackViews[0].TopCardView;
			if (topCardView != null)
			{
				int count = 0;
				foreach (var stackView in _activeStackViews)
				{
					if (stackView.TopCardView != null && _game.Matches(stackView.TopCardView.Card, topCardView.Card))
					{
						count++;
					}
				}
				if (count >= _game.MatchSize)
				{
					_expandedStackViews.Clear();
					foreach (var stackView in _activeStackViews)
					{
						var cardView = stackView.TopCardView;
						if (cardView != null && _game.Matches(cardView.Card, topCardView.Card))
						{
							_expandedStackViews.Add(stackView);
							cardView.Vibrate(true);
						}
					}
				}
			}
		}

		private bool Drop(CardStackView fromStackView, CardStackView toStackView, bool playSound = true)
		{
			bool didMove = false;
			// The source becomes the only selected stack because Move takes the selection list as
			// its set of sources.
			ClearSelection();
			if (fromStackView != null && toStackView != null)
			{
				_selectedStackViews.Add(fromStackView);
				didMove = Move(_selectedStackViews, toStackView, playSound);
			}
			UpdateHighlighter();
			return didMove;
		}

		/// <summary>
		/// Recomputes highlights from scratch: matching visible cards for _highlighterCardView,
		/// then solution hints, then available matches. The order matters because later steps only
		/// add highlights.
		/// </summary>
		private void UpdateHighlighter()
		{
			var highlighterCardView = _highlighterCardView;
			// Face-down highlighter cards and tutorial mode clear all highlights instead of
			// matching.
			if (highlighterCardView != null && !highlighterCardView.IsFaceDown && !_isInTutorial)
			{
				foreach (var cardView in _cardSpriteBatch)
				{
					if (cardView.IsVisible)
					{
						bool matches = Matches(cardView, highlighterCardView);
						cardView.IsHighlighted = matches;
					}
				}
			}
			else
			{
				foreach (var cardView in _cardSpriteBatch)
				{
					cardView.IsHighlighted = false;
				}
			}
			if (_solutionBytes != null)
			{
				if (_hintHighlightingEnabled)
				{
					_hintGenerator.HighlightNextMatch(_game, _solutionBytes);
				}
				else
				{
					_hintGenerator.ClearHighlights(_game);
				}
			}
			// This runs last, so top cards of any available match stay highlighted even after the
			// reset above.
			HighlightAvailableMatches();
		}

		/// <summary>
		/// Highlights the top card of each source stack in every match move the game lists. It only
		/// sets highlights and never clears them.
		/// </summary>
		private void HighlightAvailableMatches()
		{
			foreach (var move in _game.EnumerateUniqueMoves())
			{
				if (move.MoveType == CardMoveType.Match)
				{
					foreach (var stack in move.Sources)
					{
						stack.TopCard.View.IsHighlighted = true;
					}
				}
			}
		}

		/// <summary>
		/// Adds highlights to every card of the given value across the active stacks, including
		/// covered cards; existing highlights are left unchanged.
		/// </summary>
		private void HighlightCardValue(CardValue value)
		{
			foreach (var stack in _game.Board.ActiveStacks)
			{
				foreach (var card in stack.Cards)
				{
					if (card.Value == value)
					{
						card.View.IsHighlighted = true;
					}
				}
			}
		}

		/// <summary>
		/// Shows a move indicator over each non-empty play stack the touched stack can move onto.
		/// Indicators are indexed by the target stack's Index, and empty stacks never get one.
		/// </summary>
		private void ShowAvailableMoves()
		{
			if (_selectionInfo != null && !_isInTutorial)
			{
				foreach (var targetStackView in _playStackViews)
				{
					bool visible = (targetStackView.Stack.Count > 0);
					if (visible)
						visible = _game.CanMove(_selectionInfo.StackView.Stack, targetStackView.Stack);
					_moveIndicatorViews[targetStackView.Stack.Index].IsVisible = visible;
				}
			}
		}

		/// <summary>
		/// Plays a chained preview of possible moves. Moves from the selected or touched stack come
		/// first, after an optional delay, followed by all other moves.
		/// </summary>
		private void StartAvailableMovesAnimation(bool includeEmptyStacks = true, TimeSpan delay = default)
		{
			// The helper card view is created once, hidden, and kept in the tutorial sprite batch
			// for later calls.
			if (_animatedCardView == null)
			{
				_animatedCardView = new CardView(new Card(CardSuit.Diamonds, CardValue.Ace))
				{
					IsVisible = false
				};
				_tutorialSpriteBatch.Add(_animatedCardView);
			}
			// Any running preview is stopped so two animations never share the helper card.
			_availableMovesAnimation?.Stop();
			_animatedCardView.Opacity = 0.5f;
			CardStackView fromStackView = null;
			// A single selected stack takes priority as the source; otherwise the touched stack is
			// used.
			if (_selectedStackViews != null && _selectedStackViews.Count == 1)
				fromStackView = _selectedStackViews[0];
			else if (_selectionInfo != null)
				fromStackView = _selectionInfo.StackView;
			var delayedAnimationActions = new List<AnimationAction>();
			var otherAnimationActions = new List<AnimationAction>();
			if (delay != default)
			{
				delayedAnimationActions.Add(new AnimationAction((completion) =>
				{
					_gameTimer.Delay(delay, completion);
				}));
			}
			foreach (var fromStackView0 in _activeStackViews)
			{
				var topCardView = fromStackView0.TopCardView;
				if (topCardView == null)
					continue;

				if (topCardView != null && !topCardView.IsFaceDown)
				{
					foreach (var toStackView0 in _playStackViews)
					{
						// Moves onto empty play stacks are skipped here and handled by the
						// empty-stack pass below.
						if (_game.CanMove(fromStackView0.Stack, toStackView0.Stack))
						{
							if (toStackView0.Stack.Count == 0)
								continue;
							var animationAction = CreateMoveAnimationAction(topCardView, fromStackView0, toStackView0);
							if (fromStackView == fromStackView0)
								delayedAnimationActions.Add(animationAction);
							else
								otherAnimationActions.Add(animationAction);
						}
					}
				}
			}
			if (includeEmptyStacks)
			{
				foreach (var fromStackView0 in _activeStackViews)
				{
					var topCardView = fromStackView0.TopCardView;
					if (topCardView == null)
						continue;

					if (topCardView != null && !topCardView.IsFaceDown)
					{
						CardStackView toStackView0 = null;
						foreach (var stackView in _playStackViews)
						{
							if (stackView.Stack.Count == 0)
							{
								if (stackView.Stack.StackType == fromStackView0.Stack.StackType && stackView.Stack.Index == fromStackView0.Stack.Index)
									continue;
								// Each card gets one empty target, the play stack with the nearest
								// index. Example: from index 3, empty stacks at 1 and 6 give
								// distances 2 and 3, so index 1 is chosen; ties keep the earlier
								// stack.
								if (toStackView0 == null || Math.Abs(stackView.Stack.Index - fromStackView0.Stack.Index) < Math.Abs(toStackView0.Stack.Index - fromStackView0.Stack.Index))
									toStackView0 = stackView;
							}
						}
						if (toStackView0 != null)
						{
							var animationAction = CreateMoveAnimationAction(topCardView, fromStackView0, toStackView0);
							if (fromStackView == fromStackView0)
								delayedAnimationActions.Add(animationAction);
							else
								otherAnimationActions.Add(animationAction);
						}
					}
				}
				// Play stacks also preview a move to the nearest empty free cell, compared by
				// index in the same way.
				foreach (var fromStackView0 in _playStackViews)
				{
					var topCardView = fromStackView0.TopCardView;
					if (topCardView == null)
						continue;

					if (topCardView != null && !topCardView.IsFaceDown)
					{
						CardStackView toStackView0 = null;
						foreach (var stackView in _freeCellViews)
						{
							if (stackView.Stack.Count == 0)
							{
								if (stackView.Stack.StackType == fromStackView0.Stack.StackType && stackView.Stack.Index == fromStackView0.Stack.Index)
									continue;
								if (toStackView0 == null || Math.Abs(stackView.Stack.Index - fromStackView0.Stack.Index) < Math.Abs(toStackView0.Stack.Index - fromStackView0.Stack.Index))
									toStackView0 = stackView;
							}
						}
						if (toStackView0 != null)
						{
							var animationAction = CreateMoveAnimationAction(topCardView, fromStackView0, toStackView0);
							if (fromStackView == fromStackView0)
								delayedAnimationActions.Add(animationAction);
							else
								otherAnimationActions.Add(animationAction);
						}
					}
				}
			}

			var animation = new Animation();
			// The flag records whether an action has been added; each later action is joined with
			// AndThen, chaining all actions in list order.
			bool first = false;
			foreach (var actionAction in delayedAnimationActions)
			{
				if (first)
					animation.AndThen();
				else
					first = true;
				animation.Add(actionAction);
			}
			foreach (var actionAction in otherAnimationActions)
			{
				if (first)
					animation.AndThen();
				else
					first = true;
				animation.Add(actionAction);
			}
			animation.Start();
			// The animation is stored so the next call, or StopAvailableMovesAnimation, can stop
			// it.
			_availableMovesAnimation = animation;
		}
	}
}
