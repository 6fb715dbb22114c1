/*
 * Popover scene that shows a scrolling message and then lets the player choose free play with a
 * banner ad or a premium in-app purchase that removes ads. ShowAsync navigates to the scene,
 * starts the product lookup in the background and returns a task. OnNavigatedTo disables the
 * buttons and flags the next Arrange to begin a two-stage scroll animation, which Update applies
 * to the scroll content. The buttons are enabled when the scroll finishes or a tap on the text
 * stops it. Either choice ends in Dismiss, which navigates back and completes the task with true
 * only for a purchase not reported as canceled or failed.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Advertising;
using MatchSolitaire.ViewModel;
using NorreTo.Store;
using NorreTo.Diagnostics;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    internal sealed class RemoveAdsScene : Scene
    {
        private ScrollView _scrollView;

        private StackLayout _layout;

        private TextButton _continueButton;
        private TextButton _purchaseButton;

        /// <summary>
        /// Created by ShowAsync and completed once by Dismiss.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        private FloatAnimation _scrollAnimation;

        private GameTimer _gameTimer;

        /// <summary>
        /// Set on navigation so the next Arrange, once sizes are known, starts the auto-scroll
        /// exactly once.
        /// </summary>
        private bool _startScrolling;

        /// <summary>
        /// Cached after the first lookup that finds the product; stays null if the store call
        /// throws or has no match, so later calls retry.
        /// </summary>
        private InAppPurchaseProduct _removeAdsProduct;

        public RemoveAdsScene(GameBase game)
            : base(game)
        {
            Transition = new PopoverSceneTransition();
        }

        private static ThemeManager Theme { get { return ThemeManager.Instance; } }

        /// <summary>
        /// The empty override does not call the base, so a back press has no effect here and the
        /// scene is left through its two buttons.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        public override void Load()
        {
            base.Load();

            _scrollView = new ScrollView(ScrollOrientation.Vertical)
            {
                Origin = Origin.TopCenter,
                SmallIncrement = Theme.SmallScrollIncrement,
                ShowTouchScrollbars = false,
                HitTestVisible = true,
            };
            AddChild(_scrollView);

            _layout = new StackLayout
            {
                Origin = Origin.TopLeft,
                HitTestVisible = false,
                AutoSize = true,
            };
            _scrollView.Content.AddChild(_layout);

            AddParagraph(LocalizableString.Localize("Hi, I'm Sam!"), 10);

            AddParagraph(LocalizableString.Localize("And I'm super excited you're playing my game!"));

            AddParagraph(LocalizableString.Localize("It's important that my games are accessible to everyone, so you have the option to play completely free thanks to our advertising sponsors."));

            AddParagraph(LocalizableString.Localize("Or if you prefer, you can purchase the premium game and play without advertising interruptions."));

            AddParagraph(LocalizableString.Localize("Either way, thank you for supporting indie developers like me who are passionate about bringing unique and innovative gaming experiences to discerning players like you."));

            // The signature line is passed as is, not through Localize like the paragraphs above.
            AddParagraph("-Sam Rivers, Lantern Games");

            _continueButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("PLAY FREE"),
                Caption = LocalizableString.Localize("WATCH AN AD BETWEEN GAMES"),
                TappedAction = SelectFree,
            };
            AddChild(_continueButton);

            _purchaseButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("PLAY PREMIUM"),
                Caption = LocalizableString.Localize("WITH PURCHASE"),
                TappedAction = SafeAsync.Action(SelectPremiumAsync),
            };
            AddChild(_purchaseButton);

            _gameTimer = new GameTimer();
            _scrollAnimation = new FloatAnimation(null);
        }

        /// <summary>
        /// Each paragraph is a TextBlock stacked in _layout with only top padding, 10 by default;
        /// heading is the paragraph's text.
        /// </summary>
        private void AddParagraph(string heading, int padding = 10)
        {
            _layout.AddChild(new TextBlock
            {
                Size = new Size(-1, -1),
                Origin = Origin.TopCenter,
                Font = Theme.NormalFont,
                TextOrigin = Origin.TopLeft,
                Text = heading,
                LineBreakMode = LocalizableString.LineBreakMode,
            }, new Thickness(0, padding, 0, 0));
        }

        public override void Measure()
        {
            base.Measure();

            // The scroll view leaves 170 pixels at the bottom, where Arrange puts the two 70-pixel
            // buttons at Bottom - 150 and 10 below that, so the second ends at Bottom.
            _scrollView.Size = new Size(320, Size.Height - 170);
            _layout.Size = new Size(300, -1);
            _continueButton.Size = new Size(280, 70);
            _purchaseButton.Size = new Size(280, 70);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var center = bounds.Center;

            _scrollView.Position = new Vector2(center.X + 10, 0);
            // Content is one view-height taller than the text and the text starts one view-height
            // down, so scrolling begins on blank space and the text rises into view from below.
            _scrollView.Content.Size = new Size(_layout.Size.Width, _layout.Size.Height + _scrollView.Size.Height);
            _layout.Position = new Vector2(0, _scrollView.Size.Height);
            _continueButton.Position = new Vector2(center.X, bounds.Bottom - 150);
            _purchaseButton.Position = new Vector2(center.X, _continueButton.Bounds.Bottom + 10);

            if (_startScrolling)
            {
                _startScrolling = false;
                // Run here rather than in OnNavigatedTo because ScrollToBottom reads the sizes
                // just set above.
                ScrollToBottom();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            // While the animation runs it owns the content's y position, overwriting it each
            // frame.
            if (_scrollAnimation.IsRunning)
            {
                _scrollAnimation.Update(gameTime);
                _scrollView.Content.Position = new Vector2(_scrollView.Content.Position.X, _scrollAnimation.Value);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Buttons start disabled and are enabled only when the second scroll stage finishes or
            // a tap on the scroll view stops it.
            EnableButtons(false);
            _scrollView.Reset();
            ApplyTheme();
            Visible = true;
            _startScrolling = true;
            InvalidateLayout();
        }

        private void ScrollToBottom()
        {
            // Equals minus the text height: with a 400-high view and a 600-high layout, content is
            // 1000 high and scrollLength is -600, where the text's bottom lines up with the view's
            // bottom.
            int scrollLength = _scrollView.Size.Height - _scrollView.Content.Size.Height;
            // Two chained stages: a short move from 0 to -100, then on its completion a move from
            // -100 to scrollLength, whose completion enables the buttons.
            _scrollAnimation.Start(0, -100, TimeSpan.FromSeconds(0.25), TimeSpan.FromSeconds(0.5), new Action(() =>
            {
                _scrollAnimation.Start(-100, scrollLength, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(20), new Action(() =>
                {
                    EnableButtons(true);
                }), null);
            }), null);
        }

        public Task<bool> ShowAsync()
        {
            _tcs = new TaskCompletionSource<bool>();
            this.Navigation.NavigateTo(this, null);
            // The lookup isn't awaited, so the purchase caption can show the store price once it
            // arrives.
            SafeAsync.Invoke(GetRemoveAdsProductAsync());
            return _tcs.Task;
        }

        private void Dismiss(bool result)
        {
            // Hiding always happens, but navigation back and the result run only for the first
            // Dismiss after ShowAsync.
            Visible = false;

            var tcs = _tcs;
            if (tcs != null)
            {
                _tcs = null;
                Navigation.NavigateBack();
                // The scene navigates back before the awaited task is completed.
                tcs?.SetResult(result);
            }
        }

        private void EnableButtons(bool enable)
        {
            _continueButton.Enabled = enable;
            _purchaseButton.Enabled = enable;
        }

        private void ApplyTheme()
        {
            BackgroundColor = Theme.ControlBackgroundColor;
            _continueButton.ForegroundColor = Theme.NormalTextColor;
            _continueButton.BorderWidth = 1;
            _purchaseButton.ForegroundColor = Theme.NormalTextColor;
            _purchaseButton.BorderWidth = 1;

            foreach (var child in _layout.Children)
            {
                if (child is TextBlock txt)
                    txt.ForegroundColor = Theme.NormalTextColor;
            }
        }

        /// <summary>
        /// Called from ShowAsync to prefetch and again from SelectPremiumAsync, which reuses the
        /// cached product if one was found; a match also puts the store price in the purchase
        /// caption.
        /// </summary>
        private async Task<InAppPurchaseProduct> GetRemoveAdsProductAsync()
        {
            if (_removeAdsProduct == null)
            {
                try
                {
                    var products = await InAppPurchaseManager.Instance.GetProductsAsync();

                    foreach (var product in products)
                    {
                        if (product.ProductId == StoreProductInfo.RemoveAds.ProductId)
                        {
                            _purchaseButton.Caption = LocalizableString.Formattable($"WITH {product.Price} PURCHASE");
                            _removeAdsProduct = product;
                            break;
                        }
                    }
                }
                catch (Exception E)
                {
                    // Store errors are only logged; the method then returns what is cached, null
                    // after a first failure.
                    Trace.Write(2556676260, E);
                }
            }

            return _removeAdsProduct;
        }

        /// <summary>
        /// Any result other than Canceled or Failed counts as success and unloads the banner ad; a
        /// missing product or an exception skips the purchase and dismisses with false.
        /// </summary>
        private async Task SelectPremiumAsync()
        {
            bool success = false;

            try
            {
                var product = await GetRemoveAdsProductAsync();
                if (product != null)
                {
                    var result = await InAppPurchaseManager.Instance.PurchaseProductAsync(product);
                    if (result != InAppPurchaseResult.Canceled && result != InAppPurchaseResult.Failed)
                    {
                        success = true;
                        AdManager.Instance.UnloadBannerAd();
                    }
                }
            }
            catch (Exception E)
            {
                Trace.Write(148721006, E);
            }

            Dismiss(success);
        }

        private void SelectFree()
        {
            // Free play also returns false, so the result alone doesn't tell it apart from a
            // failed purchase.
            AdManager.Instance.LoadBannerAd();
            Dismiss(false);
        }

        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);
            if (!handled && e.State == PointerEventState.Began)
            {
                // A tap on the scroll view during the auto-scroll stops it and enables the buttons
                // at once, the same end state as letting it finish.
                if (_scrollAnimation.IsRunning)
                {
                    var pos = e.GetPosition(this);
                    if (_scrollView.Bounds.Contains(pos))
                    {
                        _scrollAnimation.Stop();
                        EnableButtons(true);
                        handled = true;
                    }
                }
            }
            return handled;
        }
    }
}
