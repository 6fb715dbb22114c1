// Stand-in for Android.Text (Mono.Android): input filters, spanned text and input types.
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    /// <summary>Editable text; Delete edits it in place.</summary>
    public class SpannableStringBuilder : Java.Lang.Object, ISpanned
    {
        /// <summary>
        /// Holds characters only, so spans on the source text are neither copied nor kept, unlike
        /// Android's SpannableStringBuilder, which keeps them.
        /// </summary>
        private readonly StringBuilder _text = new();

        public SpannableStringBuilder(Java.Lang.ICharSequence text)
        {
            foreach (char c in text)
            {
                _text.Append(c);
            }
        }

        public char CharAt(int index) => _text[index];

        public int Length() => _text.Length;

        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) => new Java.Lang.String(_text.ToString(start, end - start));

        public SpannableStringBuilder Delete(int start, int end)
        {
            _text.Remove(start, end - start);
            return this;
        }

        public IEnumerator<char> GetEnumerator() => _text.ToString().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _text.ToString();
    }

    [Flags]
    public enum InputTypes
    {
        NumberVariationNormal = 0,
        TextVariationNormal = 0,
        ClassText = 1,
        ClassNumber = 2,
        TextVariationWebEmailAddress = 0xd0,
        TextFlagNoSuggestions = 0x80000,
    }
}
