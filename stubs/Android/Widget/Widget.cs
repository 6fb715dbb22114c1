// Stand-in for Android.Widget (Mono.Android): FrameLayout, TextView and EditText, keeping text, filters and the
// text/editor callbacks without drawing.
using System.Linq;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Content.Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class TextView : View
    {
        private Text.IInputFilter[] _filters = [];
        private string _text = string.Empty;

        public TextView(Content.Context context) : base(context)
        {
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public string Text
        {
            get => _text;
            // The buffer type is ignored; the text is always kept as a plain string.
            set => SetText(value, BufferType.Normal);
        }

        public Text.InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        public int MaxLines { get; private set; }

        public void SetFilters(Text.IInputFilter[] filters)
        {
            _filters = filters ?? [];
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        /// <summary>Replaces the whole text; the input filters see it first, then OnTextChanged.</summary>
        public void SetText(string text, BufferType type) => Replace(0, _text.Length, text ?? string.Empty);

        /// <summary>
        /// Replaces [start, end) with the given text as typing does: each input filter may keep (null), replace or
        /// reject ("") the insertion, then OnTextChanged is raised.
        /// </summary>
        public void Replace(int start, int end, string insertion)
        {
            Java.Lang.ICharSequence source = new Text.SpannableStringBuilder(new Java.Lang.String(insertion));
            foreach (Text.IInputFilter filter in _filters)
            {
                Java.Lang.ICharSequence filtered = filter.FilterFormatted(source, 0, source.Length(), new Text.SpannableStringBuilder(new Java.Lang.String(_text)), start, end);
                if (filtered != null)
                {
                    source = filtered;
                }
            }
            string inserted = new string(source.ToArray());
            string before = _text;
            _text = before.Substring(0, start) + inserted + before.Substring(end);
            OnTextChanged(new Java.Lang.String(_text), start, end - start, inserted.Length);
        }

        protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        /// <summary>
        /// Does nothing; Android's TextView also runs default handling here, such as closing the
        /// keyboard on Done.
        /// </summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Content.Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            // Stores any index unchecked; Android's EditText throws IndexOutOfBoundsException for
            // an index outside the text.
            SelectionStart = index;
        }
    }
}
