/*
 * Modal numeric entry pad that builds a string of at most MaxLength decimal digits from on-screen
 * taps, hardware number keys and clipboard paste, and reports it as text, ulong and int. Every
 * edit goes through the private _stringValue buffer, and OnTextChanged then re-parses it into
 * StringValue, LongValue and Value and raises TextChanged; SetValue writes those properties
 * itself. Load must run before Measure, Arrange or ApplyThemeMode, since they use the buttons it
 * creates. ShowAsync themes, enables and clears the pad, makes it the scene's modal control and
 * returns a task that Hide completes; a press starting outside the pad calls Hide.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class NumberKeypad : Control
    {
        /// <summary>
        /// Indexed by digit, so element n holds the button labeled n; Load fills it, and Measure,
        /// Arrange and ApplyThemeMode use all ten entries.
        /// </summary>
        private TextButton[] _keypadButtons;

        private RoundButton _pasteButton;

        private ImageButton _deleteButton;

        /// <summary>
        /// Caps the digits accepted from keys, taps and paste; SetValue also cuts its displayed
        /// text to this length.
        /// </summary>
        public int MaxLength = 4;

        public NumberKeypad()
        {
            _keypadButtons = new TextButton[10];

            // _stringValue is the editable buffer; StringValue, Value and LongValue are snapshots
            // refreshed from it by OnTextChanged, or set directly by SetValue.
            _stringValue = new StringBuilder();

            HitTestVisible = true;
            BackgroundColor = Theme.ControlBackgroundColor;
        }

        public event EventHandler<string> TextChanged;

        /// <summary>
        /// Holds the same number as LongValue cast to int.
        /// </summary>
        public int Value { get; private set; }

        public ulong LongValue { get; private set; }

        public string StringValue { get; private set; }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            _pasteButton = new RoundButton
            {
                Origin = Origin.Center,
                Image = Theme.PasteIconTexture,
                BorderWidth = 1,
                TappedAction = SafeAsync.Action(PasteButton_Tapped),
            };
            AddChild(_pasteButton);

            // Each button's lambda captures its own digit, so a tap goes through the same
            // KeypadButton_Tapped path as a key press.
            _keypadButtons[0] = CreateKeypadButton('0');
            _keypadButtons[1] = CreateKeypadButton('1');
            _keypadButtons[2] = CreateKeypadButton('2');
            _keypadButtons[3] = CreateKeypadButton('3');
            _keypadButtons[4] = CreateKeypadButton('4');
            _keypadButtons[5] = CreateKeypadButton('5');
            _keypadButtons[6] = CreateKeypadButton('6');
            _keypadButtons[7] = CreateKeypadButton('7');
            _keypadButtons[8] = CreateKeypadButton('8');
            _keypadButtons[9] = CreateKeypadButton('9');

            AddChild(_keypadButtons[0]);
            AddChild(_keypadButtons[1]);
            AddChild(_keypadButtons[2]);
            AddChild(_keypadButtons[3]);
            AddChild(_keypadButtons[4]);
            AddChild(_keypadButtons[5]);
            AddChild(_keypadButtons[6]);
            AddChild(_keypadButtons[7]);
            AddChild(_keypadButtons[8]);
            AddChild(_keypadButtons[9]);

            _deleteButton = new ImageButton
            {
                Origin = Origin.Center,
                Image = Theme.DeleteButtonTexture,
                TappedAction = DeleteButton_Tapped,
                LongPressedAction = DeleteButton_LongPressed,
            };
            AddChild(_deleteButton);
        }

        private TextButton CreateKeypadButton(char value)
        {
            return new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = value.ToString(),
                BorderWidth = 1,
                TappedAction = () => KeypadButton_Tapped(value),
            };
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Keyboard input is read only while enabled, which ShowAsync turns on and Hide turns
            // off; Keyboard.Update is also skipped while disabled.
            if (Enabled)
            {
                Keyboard.Update(gameTime);

                // The chain is else-if, so at most one action runs per update: if 3 and 5 are both
                // pressed in the same frame only '3' is added. Top-row and numeric-pad keys map to
                // the same digit.
                if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D0) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad0))
                {
                    KeypadButton_Tapped('0');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D1) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad1))
                {
                    KeypadButton_Tapped('1');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D2) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad2))
                {
                    KeypadButton_Tapped('2');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D3) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad3))
                {
                    KeypadButton_Tapped('3');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D4) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad4))
                {
                    KeypadButton_Tapped('4');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D5) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad5))
                {
                    KeypadButton_Tapped('5');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D6) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad6))
                {
                    KeypadButton_Tapped('6');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D7) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad7))
                {
                    KeypadButton_Tapped('7');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D8) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad8))
                {
                    KeypadButton_Tapped('8');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D9) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.NumPad9))
                {
                    KeypadButton_Tapped('9');
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Back) || Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Delete))
                {
                    // Backspace and Delete both remove only the last digit.
                    DeleteButton_Tapped();
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.V) && (Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftControl) ||
                                                                                          Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightControl) ||
                                                                                          Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftWindows) ||
                                                                                          Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightWindows)))
                {
                    // V counts as paste only while a Control or Windows key is held;
                    // SafeAsync.Invoke starts the clipboard read without Update awaiting it.
                    SafeAsync.Invoke(PasteButton_Tapped());
                }
                else if (Keyboard.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape))
                {
                    // Escape empties the value but leaves the keypad shown.
                    Clear();
                }
            }
        }

        public override void Measure()
        {
            base.Measure();
            // All twelve buttons get the same 80 by 60 size, which GridPosition's 100 by 80
            // spacing surrounds with a 20-pixel gap.
            foreach (var btn in _keypadButtons)
                btn.Size = new Size(80, 60);

            _deleteButton.Size = new Size(80, 60);
            _pasteButton.Size = new Size(80, 60);
        }

        public override void Arrange()
        {
            base.Arrange();

            // _center must be refreshed before the GridPosition calls below, since they read it.
            _center = RenderBounds.Center.ToVector2();

            // Phone-style layout: 1-2-3 on row 0, 7-8-9 on row 2, and paste, 0, delete across row
            // 3.
            _keypadButtons[0].Position = GridPosition(1, 3);
            _keypadButtons[1].Position = GridPosition(0, 0);
            _keypadButtons[2].Position = GridPosition(1, 0);
            _keypadButtons[3].Position = GridPosition(2, 0);
            _keypadButtons[4].Position = GridPosition(0, 1);
            _keypadButtons[5].Position = GridPosition(1, 1);
            _keypadButtons[6].Position = GridPosition(2, 1);
            _keypadButtons[7].Position = GridPosition(0, 2);
            _keypadButtons[8].Position = GridPosition(1, 2);
            _keypadButtons[9].Position = GridPosition(2, 2);

            _deleteButton.Position = GridPosition(2, 3);
            _pasteButton.Position = GridPosition(0, 3);
        }

        private Vector2 _center;
        private StringBuilder _stringValue;
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Column 1 is centered and columns 0 and 2 sit 100 pixels to either side; rows start at y
        /// 50 and step 80. For example GridPosition(2, 3) for delete gives (_center.X + 100, 290).
        /// Only x uses _center.
        /// </summary>
        private Vector2 GridPosition(int column, int row)
        {
            return new Vector2(_center.X + 100 * (column - 1), 50 + 80 * row);
        }

        internal void ApplyThemeMode()
        {
            foreach (var btn in _keypadButtons)
            {
                btn.ForegroundColor = Theme.AccentColor2;
            }
            _deleteButton.ForegroundColor = Theme.ImageTintColor;
            _pasteButton.ForegroundColor = Theme.AccentColor2;

            // A fully transparent background is left as is; any other is switched to the theme
            // color.
            if (BackgroundColor.A != 0)
            {
                BackgroundColor = Theme.ControlBackgroundColor;
            }
        }

        private void KeypadButton_Tapped(char value)
        {
            // Once the buffer holds MaxLength digits, further digits are dropped without raising
            // TextChanged.
            if (_stringValue.Length < MaxLength)
            {
                // A lone zero is replaced rather than extended: buffer "0" then 7 gives "7", not
                // "07"; tapping 0 on "0" leaves "0" but still raises TextChanged.
                if (_stringValue.Length == 1 && _stringValue[0] == '0')
                {
                    _stringValue[0] = value;
                }
                else
                {
                    _stringValue.Append(value);
                }

                OnTextChanged();
            }
        }

        private void DeleteButton_Tapped()
        {
            // Delete on an empty buffer does nothing and raises no event.
            if (_stringValue.Length > 0)
            {
                _stringValue.Length--;
                OnTextChanged();
            }
        }

        private void DeleteButton_LongPressed()
        {
            Clear();
        }

        private async Task PasteButton_Tapped()
        {
            var text = await NorreTo.PlatformServices.ClipboardService.GetTextAsync();
            // A null or empty clipboard leaves the value unchanged.
            if (!string.IsNullOrEmpty(text))
            {
                // filter out non-numeric characters
                var filtered = new StringBuilder();
                // Digits are gathered from anywhere in the text and all else skipped, stopping
                // once MaxLength digits are kept: with MaxLength 4, "a1-2b345" gives "1234".
                foreach (var c in UnicodeExtensions.GetUnicodeCodePoints(text))
                {
                    if (filtered.Length >= MaxLength)
                        break;

                    if (c >= '0' && c <= '9')
                        filtered.Append((char)c);
                }

                // Parsing drops leading zeros before SetValue, so pasted "0042" shows as "42";
                // text with no digits changes nothing.
                if (filtered.Length > 0 && ulong.TryParse(filtered.ToString(), out ulong parsed))
                {
                    SetValue(parsed);
                }
            }
        }

        private void OnTextChanged()
        {
            string newString;
            // An empty buffer can't be parsed, so it maps to an empty string and zero.
            if (_stringValue.Length == 0)
            {
                newString = string.Empty;
                StringValue = newString;
                LongValue = 0;
                Value = 0;
            }
            else
            {
                newString = _stringValue.ToString();
                StringValue = newString;
                // The buffer holds only ASCII digits, at most MaxLength of them, so the
                // invariant-culture parse reads it as a plain decimal number.
                LongValue = ulong.Parse(newString, NumberStyles.Integer, CultureInfo.InvariantCulture);
                Value = (int)LongValue;
            }

            // TextChanged fires only after all three properties hold the new value.
            TextChanged?.Invoke(this, newString);
        }

        /// <summary>
        /// Clear runs on every show, so subscribers get an empty TextChanged each time; the
        /// returned task completes when Hide runs.
        /// </summary>
        public Task ShowAsync()
        {
            ApplyThemeMode();
            Visible = true;
            Enabled = true;
            Scene.SetModalControl(this, false);
            Clear();

            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        public void Hide()
        {
            Visible = false;
            Enabled = false;
            Scene.ModalControl = null;
            // The source is taken and cleared before SetResult, so a second Hide finds null and
            // completes nothing.
            var tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(true);
        }

        public void Clear()
        {
            _stringValue.Clear();
            OnTextChanged();
        }

        /// <summary>
        /// Sets the value directly, skipping the leading-zero and per-digit rules. Text is cut to
        /// MaxLength digits from the left while LongValue and Value keep the full number: with
        /// MaxLength 4, 123456 shows "1234" but LongValue is 123456.
        /// </summary>
        public void SetValue(ulong value)
        {
            var text = value.ToString(CultureInfo.InvariantCulture);

            if (text.Length > MaxLength)
                text = text.Substring(0, MaxLength);

            StringValue = text;
            LongValue = value;
            Value = (int)value;
            _stringValue.Clear();
            // The buffer is reloaded from the cut text, so the next digit or delete continues from
            // what is shown.
            _stringValue.Append(StringValue);
            TextChanged?.Invoke(this, StringValue);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = base.HandlePointerEvent(e);
            // Only a press start that no child button handled gets here; one outside the keypad's
            // bounds hides it, and one inside is still reported as handled.
            if (!handled && e.State == PointerEventState.Began)
            {
                var position = e.GetPosition(this);
                if (!RenderBounds.Contains(position))
                {
                    Hide();
                }
                handled = true;
            }
            return handled;
        }
    }
}
