/*
 * Implements a single-line text input for the game UI. The control draws its own background, text
 * and blinking caret, while keyboard entry happens in a hidden Android EditText. BeginEdit raises
 * BeforeBeginEdit, then shows the native view and soft keyboard. Native text changes return
 * through OnTextChanged into TextChanged, where TextChanging handlers may rewrite the text before
 * it is stored. An input filter on the native view drops characters that IsValidCodePoint rejects
 * and trims insertions past MaxLength. Load must run before editing can start, and a tap outside,
 * Back, the Done action, focus loss or detachment all end editing through EndEdit.
 */
using Microsoft.Xna.Framework;
using System;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace NorreTo.Game.Controls;

/// <summary>
/// Carries a proposed text change; TextChanged stores whatever AfterText holds once every handler
/// has run, so a handler can replace the new text.
/// </summary>
public class TextChangingEventArgs : EventArgs
{
    public readonly string BeforeText;

    public TextChangingEventArgs(string beforeText, string afterText)
    {
        BeforeText = beforeText;
        AfterText = afterText;
    }

    public string AfterText { get; set; }
}

/// <summary>
/// If a BeforeBeginEdit handler sets CancelEdit to true, BeginEdit returns before the native view
/// is shown.
/// </summary>
public class BeforeBeginEditEventArgs : EventArgs
{
    public BeforeBeginEditEventArgs()
    {
        CancelEdit = false;
    }

    public bool CancelEdit { get; set; }
}

public class TextBox : Control
{
    private FontAsset? _font;
    private string _text;
    private TextDrawInfo? _drawInfo;

    private bool _isEditing;
    private bool _isCaretVisible;
    private int _caretHeight;
    private readonly TimeSpan _caretBlinkRate;
    private TimeSpan _nextCaretBlinkTime;
    /// <summary>
    /// The latest TotalGameTime seen by Update, kept so ResetCaret, which gets no GameTime, can
    /// schedule the next blink.
    /// </summary>
    private TimeSpan _totalGameTime;

    public TextBox()
    {
        HitTestVisible = true;
        TextOrigin = Origin.MiddleLeft;
        _text = string.Empty;
        // A negative value means no limit; the input filter applies MaxLength only when it is zero
        // or more.
        MaxLength = -1;
        _caretBlinkRate = TimeSpan.FromMilliseconds(530);
    }

    public Scale9TextureAsset? BackgroundImage { get; set; }

    public FontAsset? Font {
        get => _font;
        set {
            if (value == _font) {
                return;
            }
            _font = value;
            // The draw info starts with the current text; from then on the Text setter keeps it in
            // sync.
            _drawInfo = new TextDrawInfo(value!) { Text = _text };
            float CapHeight = value!.MeasureString("X").Y; // The height of the capitalized letter X is the cap height.
            float baseline = value.MeasureString("y").Y - value.MeasureString("x").Y; // The height of a non appender letter is approximately the baseline height.
            // Worked example: if "X" measures 20 high and "y" is 6 taller than "x", the caret
            // height is ceil(20 + 2 * 6) = 32.
            _caretHeight = (int)MathF.Ceiling(CapHeight + 2 * baseline);
        }
    }

    public string Text {
        get => _text;
        set {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }
            if (value == _text) {
                return;
            }
            _text = value;
            // Until a font is assigned there is no draw info; the text is only stored and is
            // copied in when Font is set.
            if (_drawInfo != null) {
                _drawInfo.Text = value;
            }
        }
    }

    public Origin TextOrigin { get; set; }

    public TextInputType InputType { get; set; }

    public int MaxLength { get; set; }

    /// <summary>
    /// Number input accepts only code points 48 to 57, the digits 0 to 9. Every other input type
    /// accepts printable ASCII from space (32) to tilde (126), so control characters and anything
    /// beyond ASCII are dropped.
    /// </summary>
    private bool IsValidCodePoint(int codePoint)
    {
        if (InputType == TextInputType.Number) {
            return codePoint >= 48 && codePoint <= 57;
        }
        return codePoint >= 32 && codePoint < 127;
    }

    public event EventHandler<TextChangingEventArgs>? TextChanging;

    /// <summary>
    /// Called by the native view whenever its text differs from Text. Handlers see the old and new
    /// text, the result in AfterText becomes Text, and the caret is forced visible so it stays on
    /// while typing.
    /// </summary>
    void TextChanged(string newText)
    {
        var args = new TextChangingEventArgs(_text, newText);
        TextChanging?.Invoke(this, args);
        Text = args.AfterText;
        ResetCaret();
    }

    public event EventHandler<BeforeBeginEditEventArgs>? BeforeBeginEdit;
    public event EventHandler? AfterEndEdit;

    public void BeginEdit()
    {
        // Repeated calls while already editing do not raise BeforeBeginEdit again.
        if (_isEditing) {
            return;
        }
        var args = new BeforeBeginEditEventArgs();
        BeforeBeginEdit?.Invoke(this, args);
        if (args.CancelEdit) {
            return;
        }
        // _isEditing is set only when the native view was actually shown; PlatformBeginEdit
        // returns false before Load, after Unload, or while the view is already visible.
        if (PlatformBeginEdit()) {
            _isEditing = true;
            ResetCaret();
        }
    }

    public void EndEdit()
    {
        if (!_isEditing) {
            return;
        }

        // ClearFocus inside PlatformEndEdit can call back into EndEdit through OnFocusChanged.
        // Clearing the flag first makes that nested call return at the guard, so AfterEndEdit is
        // raised once.
        _isEditing = false;
        PlatformEndEdit();

        AfterEndEdit?.Invoke(this, EventArgs.Empty);
    }

    void ResetCaret()
    {
        _isCaretVisible = true;
        _nextCaretBlinkTime = _totalGameTime + _caretBlinkRate;
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        _totalGameTime = gameTime.TotalGameTime;
        // While editing, visibility toggles once per blink period (530 ms); outside editing the
        // flag is left alone and Draw ignores it.
        if (_isEditing && gameTime.TotalGameTime >= _nextCaretBlinkTime) {
            _isCaretVisible = !_isCaretVisible;
            _nextCaretBlinkTime = gameTime.TotalGameTime + _caretBlinkRate;
        }
    }

    public override void Draw(DrawContext context, GameTime gameTime)
    {
        base.Draw(context, gameTime);
        context.DrawTexture(BackgroundImage, RenderBounds, Color.White);
        var textPositionBounds = RenderBounds;
        // The text area is inset 10 pixels on each side of the render bounds.
        textPositionBounds.X += 10;
        textPositionBounds.Width -= 20;
        var measure = _drawInfo!.Measure;
        var textScale = Scale;
        var scaledWidth = measure.X * textScale.X;
        // Text wider than the inset area is shrunk uniformly, replacing both Scale components. For
        // example, an area 200 wide and text measuring 400 gives a scale of 0.5 on both axes.
        if (scaledWidth > textPositionBounds.Width) {
            textScale = new Vector2(textPositionBounds.Width / measure.X);
            scaledWidth = measure.X * textScale.X;
        }
        var scaledHeight = measure.Y * textScale.Y;
        // TextOrigin's X and Y factors place the text within the spare space, with 0 at the left
        // or top and 1 at the right or bottom. For example, a height of 40, a scaled text height
        // of 20 and a Y factor of 0.5 put the text 10 pixels down.
        var textPosition = new Vector2(textPositionBounds.X + TextOrigin.X * (textPositionBounds.Width - scaledWidth), textPositionBounds.Y + TextOrigin.Y * (textPositionBounds.Height - scaledHeight));
        context.DrawText(_drawInfo!, textPosition, ForegroundColor, Origin.TopLeft, textScale);
        if (_isEditing && _isCaretVisible) {
            var caretHeightScaled = _caretHeight * textScale.Y;
            // The caret sits just after the text's right edge, centred on the TextOrigin.Y
            // fraction of the text height, with both coordinates floored to whole pixels.
            var caretPosition = new Vector2(MathF.Floor(textPosition.X + scaledWidth), MathF.Floor(textPosition.Y + TextOrigin.Y * scaledHeight - caretHeightScaled * .5f));
            context.DrawLine(caretPosition, Angle.QuarterCircle, caretHeightScaled, ForegroundColor, 3f);
        }
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        if (e.State == PointerEventState.Began) {
            // Only a left mouse button press or a single-finger touch starts or ends editing.
            if (e.IsMouse && e.PointerButton == PointerButton.Left || !e.IsMouse && e.TouchCount == 1) {
                // While this box is the scene's modal control, a press outside its bounds ends
                // editing; when it is not, a press begins editing.
                if (Scene!.ModalControl == this) {
                    if (!HitTest(e)) {
                        EndEdit();
                    }
                }
                else {
                    BeginEdit();
                }
            }
        }
        // Returns true for every pointer event, whatever its state, button or touch count.
        return true;
    }

    NativeTextBox? _nativeTextBox;
    InputMethodManager? _nativeInputMethodManager;

    public override void Load()
    {
        base.Load();
        _nativeInputMethodManager = (InputMethodManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService("input_method")!;
        _nativeTextBox = new NativeTextBox(this, Microsoft.Xna.Framework.Game.Activity);
        var layoutParams = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        // The native view is moved up with a negative top margin and translation, and it stays
        // Gone until PlatformBeginEdit makes it visible.
        layoutParams.SetMargins(0, -200, 0, 0);
        _nativeTextBox.TranslationY = -200;
        _nativeTextBox.Visibility = ViewStates.Gone;
        Platform.RootLayout.AddView(_nativeTextBox, layoutParams);
    }

    public override void Unload()
    {
        base.Unload();
        // Removing the view detaches it, so OnDetachedFromWindow ends any edit in progress; with
        // the field null, later BeginEdit calls fail.
        Platform.RootLayout.RemoveView(_nativeTextBox);
        _nativeTextBox = null;
    }

    bool PlatformBeginEdit()
    {
        bool succeeded = false;
        // The visibility check also acts as a guard against starting a second edit on an already
        // visible view.
        if (_nativeTextBox != null && _nativeTextBox.Visibility != ViewStates.Visible) {
            _nativeTextBox.SetText(_text, Android.Widget.TextView.BufferType.Editable);
            if (_nativeTextBox.Text != null) {
                // Places the native cursor at the end of the existing text.
                _nativeTextBox.SetSelection(_nativeTextBox.Text.Length);
            }
            _nativeTextBox.SetInputType(InputType);
            _nativeTextBox.Visibility = ViewStates.Visible;
            _nativeTextBox.RequestFocus();
            _nativeInputMethodManager!.ShowSoftInput(_nativeTextBox, ShowFlags.Implicit);
            succeeded = true;
        }
        return succeeded;
    }

    void PlatformEndEdit()
    {
        if (_nativeTextBox != null && _nativeTextBox.Visibility == ViewStates.Visible) {
            _nativeInputMethodManager!.HideSoftInputFromWindow(_nativeTextBox.WindowToken, HideSoftInputFlags.None);
            _nativeTextBox.ClearFocus();
            _nativeTextBox.Visibility = ViewStates.Gone;
        }
    }

    /// <summary>
    /// A single-line EditText that sends its text changes and every end-of-editing signal back to
    /// the owning TextBox.
    /// </summary>
    internal sealed class NativeTextBox : Android.Widget.EditText
    {
        readonly TextBox? _textBox;

        public NativeTextBox(TextBox textBox, Android.Content.Context context)
            : base(context)
        {
            if (textBox == null) {
                throw new ArgumentNullException(nameof(textBox));
            }
            _textBox = textBox;
            SetFilters([new NativeInputFilter(this)]);
            SetMaxLines(1);
            ImeOptions = ImeAction.Done | IME_FLAG_NO_EXTRACT_UI;
        }

        const ImeAction IME_FLAG_NO_EXTRACT_UI = (ImeAction)268435456;

        /// <summary>
        /// Must be called before the native text box is to be shown.
        /// </summary>
        public void SetInputType(TextInputType inputType)
        {
            switch (inputType) {
                case TextInputType.Number:
                    InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationNormal | Android.Text.InputTypes.TextFlagNoSuggestions;
                    break;
                case TextInputType.Email:
                    InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationWebEmailAddress | Android.Text.InputTypes.TextFlagNoSuggestions;
                    break;
                default:
                    InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationNormal | Android.Text.InputTypes.TextFlagNoSuggestions;
                    break;
            }
            InputType |= Android.Text.InputTypes.TextFlagNoSuggestions;
        }

        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Android.Graphics.Rect? previouslyFocusedRect)
        {
            if (!gainFocus) {
                _textBox?.EndEdit();
            }
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }

        protected override void OnTextChanged(Java.Lang.ICharSequence? text, int start, int lengthBefore, int lengthAfter)
        {
            // _textBox can still be null while the base constructor runs. The comparison stops
            // SetText in PlatformBeginEdit, which writes the same text, from raising TextChanging.
            if (_textBox != null && _textBox.Text != Text) {
                _textBox.TextChanged(Text!);
            }
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);
        }

        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent? e)
        {
            // The Back key is seen here before the keyboard handles it, and it ends editing; the
            // base call still lets the key through.
            if (e!.KeyCode == Keycode.Back) {
                _textBox?.EndEdit();
            }
            return base.OnKeyPreIme(keyCode, e);
        }

        public override void OnEditorAction(ImeAction actionCode)
        {
            _textBox?.EndEdit();
            base.OnEditorAction(actionCode);
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            _textBox?.EndEdit();
        }

        sealed class NativeInputFilter : Java.Lang.Object, IInputFilter
        {
            static readonly Java.Lang.String EmptyString = new Java.Lang.String(string.Empty);

            NativeTextBox? _nativeTextBox;

            internal NativeInputFilter(NativeTextBox parent)
            {
                _nativeTextBox = parent;
            }

            /// <summary>
            /// Android passes source[start, end) as the text to replace dest[dstart, dend), and
            /// returning null accepts the source unchanged. The scan runs from the end backwards so
            /// each deletion does not shift the indices still to be checked.
            /// </summary>
            public Java.Lang.ICharSequence? FilterFormatted(Java.Lang.ICharSequence? source, int start, int end, ISpanned? dest, int dstart, int dend)
            {
                if (_nativeTextBox == null) {
                    return null;
                }
                Java.Lang.ICharSequence? newSource = null;
                int newEnd = end;
                var filterPredicate = _nativeTextBox._textBox!.IsValidCodePoint;
                // A SpannableStringBuilder source is edited in place; any other source is copied
                // once, at the first rejected character.
                if (source is SpannableStringBuilder sourceIsSSB) {
                    for (int index = end - 1; index >= start; --index) {
                        if (!filterPredicate((int)source!.CharAt(index))) {
                            if (newSource == null) {
                                newSource = sourceIsSSB;
                            }
                            sourceIsSSB.Delete(index, index + 1);
                            --newEnd;
                        }
                    }
                }
                else {
                    SpannableStringBuilder? newSourceBuilder = null;
                    for (int index = end - 1; index >= start; --index) {
                        if (!filterPredicate((int)source!.CharAt(index))) {
                            if (newSource == null) {
                                newSource = newSourceBuilder = new SpannableStringBuilder(source);
                            }
                            newSourceBuilder!.Delete(index, index + 1);
                            --newEnd;
                        }
                    }
                }
                int max = _nativeTextBox._textBox!.MaxLength;
                // Worked example: dest length 8, replacing dstart 3 to dend 5, with 3 kept
                // characters gives 8 - 2 + 3 = 9. With MaxLength 8, one character is cut and the
                // first 2 are kept.
                int afterInsert = dest!.Length() - (dend - dstart) + (newEnd - start);
                if (max >= 0 && afterInsert > max) {
                    int removeCount = afterInsert - max;
                    newEnd -= removeCount;
                    if (newEnd > start) {
                        if (newSource == null) {
                            newSource = source!.SubSequenceFormatted(start, newEnd);
                        }
                        else {
                            newSource = newSource.SubSequenceFormatted(start, newEnd);
                        }
                    }
                    else {
                        // If no inserted character fits, returning an empty sequence rejects the
                        // insertion entirely.
                        newSource = EmptyString;
                    }
                }
                return newSource;
            }
        }
    }
}
