using System;
using System.Globalization;
using NorreTo.Game.Controls;

namespace MatchSolitaire.Localization
{
    /// <summary>
    /// Marks every string that passes through localization with brackets, so a string shown
    /// without them was never localized.
    /// </summary>
    internal sealed class PseudoTranslation : Translation
    {
        internal PseudoTranslation(CultureInfo cultureInfo, Func<int, int> pluralRule, LineBreakMode lineBreakMode)
            : base(cultureInfo, pluralRule, lineBreakMode)
        {
        }

        internal override string GetTranslationOrDefault(string defaultString)
        {
            return Decorate(base.GetTranslationOrDefault(defaultString));
        }

        internal override string GetTranslationOrDefault(string defaultSingularString, string defaultPluralString, int count)
        {
            return Decorate(base.GetTranslationOrDefault(defaultSingularString, defaultPluralString, count));
        }

        private static string Decorate(string text)
        {
            // Format placeholders such as {0} are left as they are.
            return text == null ? null : "[" + text + "]";
        }
    }
}
