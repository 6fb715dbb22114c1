/*
 * Shows a modal overlay for a weekly team event. Load builds four overlapping layouts once: team
 * choice, ticket purchase, live scores and results. Each showing makes at most one of them visible
 * according to EventManager's state, or hides the view when none applies. ShowAsync applies theme
 * colours, enables buttons, creates a completion source and starts UpdateView, which picks the
 * layout with UpdateState, awaits any first-time hint dialogs, then registers the view as the
 * scene's modal control. The returned task completes when Hide runs and is cancelled by Cancel.
 * The Add helpers record every heading, label and button in lists that ApplyTheme and
 * EnableButtons walk, and _canClose, tied to button enabling, blocks dismissal while a tapped
 * action is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NorreTo.Library;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
   /// <summary>
   /// A modal activity for a weekly event
   /// </summary>
   /// <remarks>
   /// The view has four visual states, based on what the current event is doing
   /// - If the user has not yet joined a team - show the team selection UI
   /// - Otherwise - if the user has not yet bought a ticket for the current event - show
   ///   the buy ticket UI
   /// - Otherwise - if the current event is live - show the scoreboard
   /// - Otherwise - if the last event is complete - show the results and claim UI
   /// - Otherwise - show nothing
   /// </remarks>
   public sealed class EventView : Control
   {
      public EventView()
      {
         // Makes the overlay take part in hit testing, which HandlePointerEvent depends on to see
         // taps that no child handles.
         this.HitTestVisible = true;
      }

      private ThemeManager Theme => ThemeManager.Instance;

      /// <summary>
      /// Builds every layout once. All of them stay children of this control, and UpdateState
      /// switches them on and off by visibility. The team buttons are created with no action, text
      /// or icon, because SetTeamButtonState fills those in on each showing.
      /// </summary>
      public override void Load()
      {
         base.Load();

         // One size shared by the buy, progress and results team images.
         Size buttonSize = new Size(75);

         var eventManager = EventManager.Instance;

         _chooseTeamLayout = new StackLayout()
         {
            Origin = Origin.Center,
            HitTestVisible = true
         };

         this.AddChild(_chooseTeamLayout);

         this.AddLabel(
            _chooseTeamLayout, LocalizableString.Localize("CHOOSE YOUR TEAM!"), font: null, padding: 0);

         // Only the first team button gets padding 25, to separate the list from the heading. The
         // other three use 10.
         _team1Button = this.AddButton(
            _chooseTeamLayout, action: null, text: null, caption: null, icon: null, alignLeft: true, padding: 25);

         _team2Button = this.AddButton(
            _chooseTeamLayout, action: null, text: null, caption: null, icon: null, alignLeft: true, padding: 10);

         _team3Button = this.AddButton(
            _chooseTeamLayout, action: null, text: null, caption: null, icon: null, alignLeft: true, padding: 10);

         _team4Button = this.AddButton(
            _chooseTeamLayout, action: null, text: null, caption: null, icon: null, alignLeft: true, padding: 10);

         _buyLayout = new StackLayout()
         {
            Origin = Origin.Center,
            HitTestVisible = true
         };

         this.AddChild(_buyLayout);

         _buyTeamImage = new Image()
         {
            Origin = Origin.TopCenter,
            ImageOrigin = Origin.Center,
            ForegroundColor = Color.White,
            Size = buttonSize
         };

         _buyLayout.AddChild(_buyTeamImage, new Thickness(0f, 0f, 0f, 20f));

         this.AddHeading(
            _buyLayout, LocalizableString.Localize("CURRENT JACKPOT"), font: null, padding: 5);

         // A negative top margin pulls the value label up under its heading. The same pattern is
         // used for each heading and value pair below.
         _buyJackpotLabel = this.AddLabel(
            _buyLayout, text: null, font: null, padding: -5);

         // The caption is not null, so AddButton gives this button the taller 70 height. The
         // handler is wrapped by SafeAsync.Action because it is async.
         _buyButton = this.AddButton(
            _buyLayout, SafeAsync.Action(BuyTicket_Tapped), LocalizableString.Localize("BUY TICKET"),
            LocalizableString.FormatPlural("{0} COIN TO ENTER", "{0} COINS TO ENTER", 100),
            Theme.TicketTexture, alignLeft: false, padding: 20);

         _progressLayout = new StackLayout()
         {
            Origin = Origin.Center,
            HitTestVisible = true
         };

         this.AddChild(_progressLayout);

         _progressTeamImage = new Image()
         {
            Origin = Origin.TopCenter,
            ImageOrigin = Origin.Center,
            ForegroundColor = Color.White,
            Size = buttonSize
         };

         _progressLayout.AddChild(_progressTeamImage, new Thickness(0f, 0f, 0f, 20f));

         // Created without text because UpdateState sets it per showing to CURRENT JACKPOT or
         // JACKPOT, depending on IsOpen.
         _progressJackpotHeading = this.AddHeading(
            _progressLayout, text: null, font: null, padding: 5);

         _progressJackpotLabel = this.AddLabel(
            _progressLayout, text: null, font: null, padding: -5);

         this.AddHeading(
            _progressLayout, LocalizableString.Localize("TEAM SCORES"), font: null, padding: 10);

         // Receives four team scores from UpdateState while the event is active.
         _progressHistogramView = new EventHistogramView()
         {
            Origin = Origin.TopCenter,
            Size = new Size(200, 160)
         };

         _progressLayout.AddChild(_progressHistogramView, new Thickness(0f, 5f, 0f, 0f));

         _completeLayout = new StackLayout()
         {
            Origin = Origin.Center,
            HitTestVisible = true
         };

         this.AddChild(_completeLayout);

         _completeTeamImage = new Image()
         {
            Origin = Origin.TopCenter,
            ImageOrigin = Origin.Center,
            ForegroundColor = Color.White,
            Size = buttonSize,
         };

         _completeLayout.AddChild(_completeTeamImage, new Thickness(0f, 0f, 0f, 10f));

         this.AddHeading(
            _completeLayout, LocalizableString.Localize("EVENT RESULTS"), font: Theme.SmallFont, padding: 5);

         _completeWinnerLabel = this.AddLabel(
            _completeLayout, text: null, font: null, padding: -5);

         _completeHistogramView = new EventHistogramView()
         {
            Origin = Origin.TopCenter,
            Size = new Size(200, 160)
         };
         
         _completeLayout.AddChild(_completeHistogramView, new Thickness(0f, 15f, 0f, 0f));
            
         // Kept in fields, along with the countdown, so UpdateState can swap them with the claim
         // button depending on CanClaimReward.
         _completeNextStartTimeHeading = this.AddHeading(
            _completeLayout, LocalizableString.Localize("NEXT EVENT"), font: Theme.SmallFont, padding: 10);

         _completeNextStartTimeCountdown = this.AddCountdownLabel(
            _completeLayout, text: null, font: null, padding: -5);

         // An empty caption rather than null keeps the 70 height, which leaves room for the ticket
         // and coin caption that UpdateState writes later.
         _claimButton = this.AddButton(
            _completeLayout, SafeAsync.Action(ClaimReward_Tapped), LocalizableString.Localize("CLAIM PRIZE"), caption: "", Theme.TicketTexture, alignLeft: false, padding: 25);
      }

      /// <summary>
      /// Creates a 240 by 30 centred label, using NormalFont unless a font is given, with a top
      /// margin equal to padding. Registering it in _headings makes ApplyTheme give it the accent
      /// colour instead of the normal text colour.
      /// </summary>
      private Label AddHeading(StackLayout layout, string? text, FontAsset? font = null, int padding = 5)
      {
         if (font == null)
         {
            font = Theme.NormalFont;
         }

         Label label = new Label()
         {
            Size = new Size(240, 30),
            Font = font,
            Origin = Origin.TopCenter,
            TextOrigin = Origin.Center,
            Text = text
         };

         layout.AddChild(label, new Thickness(0f, padding, 0f, 0f));

         _headings.Add(label);

         return label;
      }

      /// <summary>
      /// Same as AddHeading but 40 tall and defaulting to LargeFont. The label is registered in
      /// _labels, so ApplyTheme colours it as normal text.
      /// </summary>
      private Label AddLabel(StackLayout layout, string? text, FontAsset? font = null, int padding = 5)
      {
         if (font == null)
         {
            font = Theme.LargeFont;
         }

         Label label = new Label()
         {
            Size = new Size(240, 40),
            Font = font,
            Origin = Origin.TopCenter,
            TextOrigin = Origin.Center,
            Text = text
         };

         layout.AddChild(label, new Thickness(0f, padding, 0f, 0f));
         
         _labels.Add(label);

         return label;
      }

      /// <summary>
      /// Sized like a heading, but registered in _labels, so the countdown gets the normal text
      /// colour rather than the accent colour.
      /// </summary>
      private CountdownLabel AddCountdownLabel(StackLayout layout, string? text, FontAsset? font = null, int padding = 5)
      {
         if (font == null)
         {
            font = Theme.NormalFont;
         }

         CountdownLabel label = new CountdownLabel()
         {
            Size = new Size(240, 30),
            Font = font,
            Origin = Origin.TopCenter,
            TextOrigin = Origin.Center,
            Text = text
         };

         layout.AddChild(label, new Thickness(0f, padding, 0f, 0f));
         
         _labels.Add(label);

         return label;
      }

      /// <summary>
      /// Width is 240 for left-aligned buttons and 280 otherwise. Height is 55 when caption is null
      /// and 70 otherwise, so the claim button (caption "") is 280 by 70 and a team button is 240
      /// by 55. Every button joins _buttons, so EnableButtons covers it.
      /// </summary>
      private TextButton AddButton(StackLayout layout, Action? action, string? text, string? caption = null, TextureAsset? icon = null, bool alignLeft = false, int padding = 5)
      {
         var font = Theme.LargeFont;
         var textOrigin = alignLeft ? Origin.MiddleLeft : Origin.Center;
         int width = alignLeft ? 240 : 280;

         TextButton button = new TextButton()
         {
            Size = new Size(width, caption == null ? 55 : 70),
            Font = font,
            Origin = Origin.TopCenter,
            TextOrigin = textOrigin,
            Text = text, 
            Caption = caption,
            Icon = icon,
            TappedAction = action
         };

         layout.AddChild(button, new Thickness(0f, padding, 0f, 0f));

         _buttons.Add(button);

         return button;
      }

      /// <summary>
      /// Each layout takes this control's full width and a fixed height. The results layout is
      /// tallest at 400 because it stacks the most items.
      /// </summary>
      public override void Measure()
      {
         base.Measure();

         _chooseTeamLayout.Size = new Size(Size.Width, 360);
         _buyLayout.Size = new Size(Size.Width, 240);
         _progressLayout.Size = new Size(Size.Width, 360);
         _completeLayout.Size = new Size(Size.Width, 400);
      }

      /// <summary>
      /// All four layouts are placed at the same centre point. Since they use Origin.Center they
      /// overlap, which works only because UpdateState leaves at most one visible.
      /// </summary>
      public override void Arrange()
      {
         base.Arrange();

         var position = RenderBounds.Center.ToVector2();

         _chooseTeamLayout.Position = position;
         _buyLayout.Position = position;
         _progressLayout.Position = position;
         _completeLayout.Position = position;
      }

      /// <summary>
      /// The cast requires the view to sit in a JourneyStartScene. Scene is asserted non-null, and
      /// any other scene type makes the cast throw.
      /// </summary>
      private JourneyStartScene StartScene => (JourneyStartScene)Scene!;

      /// <summary>
      /// Throws while a showing is still pending, that is while _tcs is set. The awaited task
      /// finishes normally when Hide runs. When Cancel runs the task is cancelled, so the awaiting
      /// caller gets a TaskCanceledException.
      /// </summary>
      public async Task ShowAsync()
      {
         if (_tcs != null)
         {
            throw new InvalidOperationException("Modal event view already displayed.");
         }

         // Colours are reapplied on every showing so the current theme values are used, not those
         // from Load time.
         this.ApplyTheme();

         Visible = true;
         // Also sets _canClose, so a new showing can be dismissed even if the previous one ended
         // with buttons disabled by an action handler.
         this.EnableButtons(true);

         // The completion source is created before UpdateView starts, so a Hide from UpdateState's
         // final branch completes it and ShowAsync returns at once.
         var tcs = _tcs = new TaskCompletionSource<bool>();

         // UpdateView is started without being awaited. ShowAsync waits only on the completion
         // source, which Hide or Cancel resolve.
         SafeAsync.Invoke(UpdateView());
         
         await tcs.Task;
      }

      /// <summary>
      /// Called from ShowAsync and again after a team is chosen. Each call re-reads EventManager
      /// through UpdateState, so the layout moves to the next step.
      /// </summary>
      private async Task UpdateView()
      {
         this.UpdateState();

         await ShowHint();
         
         // The modal is registered only after any first-time hints have been awaited, so the
         // instruction dialogs are shown before the overlay takes the modal slot; an overlay that
         // UpdateState has hidden is not registered.
         if (this.Visible)
         {
            this.Scene!.SetModalControl(this, true, this.Theme.ControlBackgroundColor, animateBlur: true);
         }
      }

      /// <summary>
      /// Tests the layouts in the same order UpdateState sets them, so it shows only the hint for
      /// the visible step. Each flag is set only after the last dialog of its group returns. The
      /// results layout has no hint here, because DidHide handles it on dismissal.
      /// </summary>
      private async Task ShowHint()
      {
         if (_chooseTeamLayout.Visible)
         {
            if (!HintFlags.HasShownTeamEventChooseHint)
            {
               await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("JOIN A TEAM TO PLAY IN THE WEEKLY TEAM EVENT!"), buttonText: LocalizableString.Localize("GOT IT"));
               HintFlags.HasShownTeamEventChooseHint.Value = true;
            }
         }
         else if (_buyLayout.Visible)
         {
            if (!HintFlags.HasShownTeamEventTicketHint)
            {
               await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("BUY A TICKET TO ENTER THE TEAM EVENT AND PLAY FOR THE JACKPOT!"), buttonText: LocalizableString.Localize("GOT IT"));
               await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("TICKET SALES GO TO THE JACKPOT WHICH IS SPLIT BY THE WINNING TEAM."), buttonText: LocalizableString.Localize("GOT IT"));
               await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("YOU CAN STILL PLAY FOR YOUR TEAM WITHOUT A TICKET, BUT YOU WON'T BE ELIGIBLE FOR A PRIZE."), buttonText: LocalizableString.Localize("GOT IT"));
               HintFlags.HasShownTeamEventTicketHint.Value = true;
            }
         }
         else if (_progressLayout.Visible)
         {
            if (!HintFlags.HasShownTeamEventScoringHint)
            {
               await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("ALL THE COINS YOU COLLECT DURING THE EVENT BRING YOUR TEAM CLOSER TO VICTORY!"), buttonText: LocalizableString.Localize("GOT IT"));
               HintFlags.HasShownTeamEventScoringHint.Value = true;
            }
         }
      }

      /// <summary>
      /// Clears the modal slot, then resolves the pending task with true. _tcs is nulled before
      /// TrySetResult because continuations of a completion source created without options may run
      /// inline, and a continuation that calls ShowAsync again must not hit the already-displayed
      /// check. A second Hide only resets visibility and the modal slot.
      /// </summary>
      private void Hide()
      {
         this.Visible = false;
         this.Scene!.ModalControl = null;

         var tcs = _tcs;
         if (tcs != null)
         {
            _tcs = null;
            tcs.TrySetResult(true);
         }
      }

      /// <summary>
      /// Public dismissal that mirrors Hide, except that the pending task is cancelled instead of
      /// completed. It is ignored while _canClose is false, which is its default before the first
      /// showing and its value while an action handler runs.
      /// </summary>
      public void Cancel()
      {
         // Don't allow the event overlay to be dismissed except in certain conditions
         if (!_canClose)
         {
            return;
         }

         this.Visible = false;
         this.Scene!.ModalControl = null;

         var tcs = _tcs;
         if (tcs != null)
         {
            _tcs = null;
            tcs.TrySetCanceled();
         }
      }
      
      /// <summary>
      /// Runs after Hide, which clears only this control's Visible. _completeLayout keeps the
      /// visibility UpdateState gave it, so the check still reflects which step was on screen.
      /// </summary>
      private async Task DidHide()
      {
         // Show a hint the first time the event results are dismissed
         if (_completeLayout.Visible && !HintFlags.HasShownTeamEventNextHint)
         {
            await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("COME BACK FOR A NEW TEAM EVENT EVERY WEEKEND!"), buttonText: LocalizableString.Localize("GOT IT"));
            HintFlags.HasShownTeamEventNextHint.Value = true;
         }
      }

      /// <summary>
      /// Team ids run from 1 to 4 while the icon list is zero-based, so team 3 uses
      /// TeamIconTextures[2]. The lambda captures this call's teamId, so each button selects the
      /// team it shows.
      /// </summary>
      private void SetTeamButtonState(TextButton button, int teamId)
      {
         button.Icon = this.Theme.TeamIconTextures[teamId - 1];
         button.IconTint = Color.White;
         button.Text = LocalizableString.ToUpper(EventManager.Instance.GetTeamName(teamId));
         button.TappedAction = SafeAsync.Action(() => SelectTeam_Tapped(teamId));
      }

      /// <summary>
      /// The checks run in priority order and the first match wins. A user who already holds a
      /// ticket during an open sale (TicketCount above 0) falls through to the scores branch. When
      /// nothing matches, Hide completes ShowAsync at once.
      /// </summary>
      private void UpdateState()
      {
         var eventManager = EventManager.Instance;

         if (eventManager.CanSelectTeam)
         {
            _chooseTeamLayout.Visible = true;
            _buyLayout.Visible = false;
            _progressLayout.Visible = false;
            _completeLayout.Visible = false;

            // The seed comes from TickCount, so the order changes between showings. The four
            // buttons are fixed slots, and each slot receives whichever team lands in its
            // position.
            int[] teamIds = new int[] { 1, 2, 3, 4 };
            var random = new RandomSequenceGenerator(Environment.TickCount, false);
            random.Shuffle(teamIds);

            this.SetTeamButtonState(_team1Button, teamIds[0]);
            this.SetTeamButtonState(_team2Button, teamIds[1]);
            this.SetTeamButtonState(_team3Button, teamIds[2]);
            this.SetTeamButtonState(_team4Button, teamIds[3]);

            // Re-enables the team buttons and _canClose for this step.
            this.EnableButtons(true);
         }
         else if (eventManager.CanBuyTicket && (eventManager.TicketCount == 0))
         {
            _chooseTeamLayout.Visible = false;
            _buyLayout.Visible = true;
            _progressLayout.Visible = false;
            _completeLayout.Visible = false;

            // TeamId is 1-based like the ids in SetTeamButtonState, hence the minus one.
            _buyTeamImage.Source = this.Theme.TeamIconTextures[eventManager.TeamId - 1];
            _buyJackpotLabel.Text = EventManager.GetAbbreviatedValue(eventManager.EventValue);

            _buyButton.Visible = true;
            _buyButton.Enabled = true;
         }
         else if (eventManager.IsActive)
         {
            _chooseTeamLayout.Visible = false;
            _buyLayout.Visible = false;
            _progressLayout.Visible = true;
            _completeLayout.Visible = false;
            
            _progressTeamImage.Source = this.Theme.TeamIconTextures[eventManager.TeamId - 1];

            _progressJackpotHeading.Text = eventManager.IsOpen ?
               LocalizableString.Localize("CURRENT JACKPOT") :
               LocalizableString.Localize("JACKPOT");

            _progressJackpotLabel.Text = EventManager.GetAbbreviatedValue(eventManager.EventValue);

            // Scores are passed in team-id order 1 to 4, independent of the shuffled button order.
            _progressHistogramView.SetSeries(new int[]
            {
               eventManager.Team1Score,
               eventManager.Team2Score,
               eventManager.Team3Score,
               eventManager.Team4Score
            });
         }
         else if (eventManager.IsComplete)
         {
            _chooseTeamLayout.Visible = false;
            _buyLayout.Visible = false;
            _progressLayout.Visible = false;
            _completeLayout.Visible = true;

            _completeTeamImage.Source = this.Theme.TeamIconTextures[eventManager.TeamId - 1];

            // The player's own team gets a fixed message. Any other winner is named using its
            // upper-cased team name.
            int winningTeamId = eventManager.WinningTeamId;
            if (winningTeamId == eventManager.TeamId)
            {
               _completeWinnerLabel.Text = LocalizableString.Localize("YOUR TEAM WON!");
            }
            else
            {
               string winningTeamName = LocalizableString.ToUpper(eventManager.GetTeamName(winningTeamId));
               _completeWinnerLabel.Text = LocalizableString.Formattable($"{winningTeamName} WON!");
            }

            _completeHistogramView.SetSeries(new int[]
            {
               eventManager.Team1Score,
               eventManager.Team2Score,
               eventManager.Team3Score,
               eventManager.Team4Score
            });
            
            // The countdown targets the next event's start time, which is given in UTC.
            _completeNextStartTimeCountdown.UtcEventTime = eventManager.NextStartTime;

            // The coin figure is TicketCount times WinningTicketValue. For example, 2 tickets
            // worth 150 each passes 300 to the COIN or COINS plural.
            string ticketLabel = LocalizableString.FormatPlural("{0} TICKET", "{0} TICKETS", eventManager.TicketCount);
            string coinLabel = LocalizableString.FormatPlural("{0} COIN", "{0} COINS", eventManager.TicketCount * eventManager.WinningTicketValue);
            _claimButton.Caption = $"{ticketLabel} = {coinLabel}";

            // When a prize is claimable, the claim button takes the place of the next-event
            // countdown. Otherwise the countdown shows and the claim button is both hidden and
            // disabled.
            if (eventManager.CanClaimReward)
            {
               _completeNextStartTimeHeading.Visible = false;
               _completeNextStartTimeCountdown.Visible = false;

               _claimButton.Visible = true;
               _claimButton.Enabled = true;
            }
            else
            {
               _completeNextStartTimeHeading.Visible = true;
               _completeNextStartTimeCountdown.Visible = true;

               _claimButton.Visible = false;
               _claimButton.Enabled = false;
            }
            
            // Item visibility inside the stack layout changed above, so the layout is invalidated
            // and reflows.
            _completeLayout.InvalidateLayout();
         }
         else
         {
            this.Hide();
         }
      }

      /// <summary>
      /// Buttons get the normal text colour and a 1-pixel border, labels (including the countdown)
      /// get the normal text colour, and headings get AccentColor2. The histograms theme
      /// themselves.
      /// </summary>
      private void ApplyTheme()
      {
         foreach (var button in _buttons)
         {
            button.ForegroundColor = this.Theme.NormalTextColor;
            button.BorderWidth = 1f;
         }

         foreach (var label in _labels)
         {
            label.ForegroundColor = this.Theme.NormalTextColor;
         }

         foreach (var label in _headings)
         {
            label.ForegroundColor = this.Theme.AccentColor2;
         }

         _progressHistogramView.ApplyTheme();
         _completeHistogramView.ApplyTheme();
      }

      /// <summary>
      /// Ties dismissal to button state. Disabling buttons during an async action also blocks
      /// Cancel and dismissal by tapping outside until EnableButtons(true) or the next showing.
      /// </summary>
      private void EnableButtons(bool enabled)
      {
         foreach (var button in _buttons)
         {
            button.Enabled = enabled;
         }
         
         _canClose = enabled;
      }

      /// <summary>
      /// Returns true whether or not a child handled the event, so pointer input does not reach
      /// controls beneath the overlay. Only the start of a press that no child handled can dismiss
      /// it.
      /// </summary>
      public override bool HandlePointerEvent(PointerEventArgs e)
      {
         if (!base.HandlePointerEvent(e))
         {
            if (e.State == PointerEventState.Began)
            {
               // Dismiss on taps outside the event view
               if (_canClose)
               {
                  this.Hide();
                  // Started without awaiting, after Hide has already resolved ShowAsync, so the
                  // results hint may appear once the overlay is gone.
                  SafeAsync.Invoke(DidHide());
               }
            }
         }

         return true;
      }
      
      /// <summary>
      /// Disables buttons and closing while TrySelectTeam is awaited, so a second tap or an outside
      /// tap cannot interleave with the selection.
      /// </summary>
      private async Task SelectTeam_Tapped(int teamId)
      {
         this.EnableButtons(false);

         if (await EventManager.Instance.TrySelectTeam(teamId))
         {
            // After a successful selection the buttons and close permission are restored and the
            // view is rebuilt, which moves it to the ticket screen and shows that step's first-time
            // hint.
            this.EnableButtons(true);
            SafeAsync.Invoke(this.UpdateView());
         }
         else
         {
            // Dismiss if the team could not be selected
            this.Hide();
         }
      }

      /// <summary>
      /// Buttons stay disabled for the whole attempt, and the finally block hides the overlay after
      /// a purchase, a refusal, a false result from BuyTicketAsync or an exception. Only a
      /// successful purchase shows the claim reminder first.
      /// </summary>
      private async Task BuyTicket_Tapped()
      {
         this.EnableButtons(false);

         try
         {
            // When the check fails, balanceAfterBuy is used as a negative shortfall. A value of
            // -40, for example, becomes "YOU NEED 40 MORE COINS" through Math.Abs.
            if (Journey.Main.CanPurchaseEventTickets(1, out int balanceAfterBuy))
            {
               bool success = await EventManager.Instance.BuyTicketAsync();

               if (success)
               {
                  await this.StartScene.ShowInstructionsAsync(LocalizableString.Localize("DON'T FORGET TO CLAIM YOUR PRIZE IF YOUR TEAM WINS THE EVENT!"), buttonText: LocalizableString.Localize("GOT IT"));
               }
            }
            else
            {
               string label = LocalizableString.FormatPlural("YOU NEED {0} MORE COIN TO BUY THIS TICKET!", "YOU NEED {0} MORE COINS TO BUY THIS TICKET!", Math.Abs(balanceAfterBuy));
               await this.StartScene.ShowInstructionsAsync(label, buttonText: LocalizableString.Localize("GOT IT"));
            }
         }
         catch (Exception ex)
         {
            // The exception is reported with a fixed numeric id and not rethrown, so the finally
            // block still hides the overlay.
            CrashReportProvider.ReportException(127175126, ex);
         }
         finally
         {
            this.Hide();
         }
      }

      /// <summary>
      /// Follows the same pattern as BuyTicket_Tapped: buttons are disabled, failures are reported
      /// rather than rethrown, and the overlay hides in every outcome.
      /// </summary>
      private async Task ClaimReward_Tapped()
      {
         this.EnableButtons(false);

         try
         {
            await EventManager.Instance.ClaimRewardAsync();
         }
         catch (Exception ex)
         {
            CrashReportProvider.ReportException(3243691403, ex);
         }
         finally
         {
            this.Hide();
         }
      }

      /// <summary>
      /// These controls are created in Load and marked non-null with null!. Any member that reads
      /// them assumes Load has already run.
      /// </summary>
      private StackLayout _chooseTeamLayout = null!;
      private TextButton _team1Button = null!;
      private TextButton _team2Button = null!;
      private TextButton _team3Button = null!;
      private TextButton _team4Button = null!;

      private StackLayout _buyLayout = null!;
      private Image _buyTeamImage = null!;
      private Label _buyJackpotLabel = null!;
      private TextButton _buyButton = null!;

      private StackLayout _progressLayout = null!;
      private Image _progressTeamImage = null!;
      private Label _progressJackpotHeading = null!;
      private Label _progressJackpotLabel = null!;
      private EventHistogramView _progressHistogramView = null!;
      
      private StackLayout _completeLayout = null!;
      private Image _completeTeamImage = null!;
      private Label _completeWinnerLabel = null!;
      private Label _completeNextStartTimeHeading = null!;
      private CountdownLabel _completeNextStartTimeCountdown = null!;
      private TextButton _claimButton = null!;
      private EventHistogramView _completeHistogramView = null!;

      /// <summary>
      /// False until EnableButtons(true) runs. Gates both Cancel and dismissal by tapping outside.
      /// </summary>
      private bool _canClose;
      /// <summary>
      /// Non-null only while a showing is pending. ShowAsync uses it as the re-entry guard, and
      /// Hide or Cancel resolve and clear it.
      /// </summary>
      private TaskCompletionSource<bool>? _tcs;
      /// <summary>
      /// Filled by AddHeading, AddLabel, AddCountdownLabel and AddButton during Load, and walked by
      /// ApplyTheme and EnableButtons.
      /// </summary>
      private List<Label> _headings = new List<Label>();
      private List<Label> _labels = new List<Label>();
      private List<TextButton> _buttons = new List<TextButton>();
   }
}
