using System;
using System.Globalization;
using NorreTo.Game.Controls;

namespace MatchSolitaire.Localization
{
    /// <summary>
    /// Encapsulates translated strings and plurals (cardinal and ordinal).
    /// </summary>
    internal class Translation
    {
        // Specifies the default routines and rules to apply when a translation or culture is not available.
        internal static readonly Translation Default = new Translation(
            new CultureInfo("en-us"),
            n => n == 1 ? 0 : 1,
            LineBreakMode.Whitespace);

        // A reasonable pseudo translation, useful for confirming all strings are localized.
        internal static readonly Translation Pseudo = new PseudoTranslation(
            CultureInfo.InvariantCulture,
            n => n == 1 ? 0 : 1,
            LineBreakMode.Whitespace);

        // Specifies the translation to use for localization.
        internal static Translation Current = Default;

        /// <summary>
        /// These three fields are fixed at construction; switching language means replacing Current
        /// with another instance.
        /// </summary>
        internal readonly CultureInfo CultureInfo;
        internal readonly Func<int, int> PluralRule;
        internal readonly LineBreakMode LineBreakMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="Translation"/> class.
        /// </summary>
        /// <param name="cultureInfo">Specifies the culture associated with the translation.</param>
        /// <param name="pluralRule">A function that determines the plural index for a given count. For singular, return 0. Otherwise return the index into the array of specialized translations. If the translation is missing, should return the index for the equivalent of 'everything else'--this will typically by '1'.</param>
        /// <param name="lineBreakMode">A value indicating how words are broken and carried onto the next line when a pragraph is wrapped.</param>
        protected Translation(CultureInfo cultureInfo, Func<int, int> pluralRule, LineBreakMode lineBreakMode)
        {
            this.CultureInfo = cultureInfo;
            this.PluralRule = pluralRule;
            this.LineBreakMode = lineBreakMode;
        }

        /// <summary>
        /// Gets the translation of the specified string.
        /// </summary>
        /// <param name="defaultString">The string to translate.</param>
        /// <returns>If a translation exists, that translation; otherwise the specified default string.</returns>
        internal virtual string GetTranslationOrDefault(string defaultString)
        {
            string[] translations;
            if (this.TryGetTranslations(defaultString, out translations))
            {
                // A non-null array whose first entry is null still falls back to the default
                // string, so a key can exist without a singular translation.
                return translations[0] ?? defaultString;
            }
            return defaultString;
        }

        /// <summary>
        /// Gets the translation of the specified string and plural values.
        /// </summary>
        /// <param name="defaultSingularString">The string to translate into the singular form specified by the plural rule.</param>
        /// <param name="defaultPluralString">The string to return if a singular form does not exist.</param>
        /// <param name="count">The value to apply to the singular form.</param>
        /// <returns>If a translation exists, that translation; otherwise <see paramref="defaultSingularString"/> if count is the singular form, or <see paramref="defaultPluralString"/>.</returns>
        internal virtual string GetTranslationOrDefault(string defaultSingularString, string defaultPluralString, int count)
        {
            string result = null;

            // The rule runs before the lookup, so it runs even when no translation exists; its
            // index also picks between the two default strings below.
            int pluralIndex = this.PluralRule(count);
            string[] translations;
            if (this.TryGetTranslations(defaultSingularString, out translations))
            {
                // There is a translation for this string, but pluralIndex may be a zero index for the value 1; or a representative value for a group (like 2 for fractional/decimal values, or 3 for a value greater than 10); or the index for the 'default' group (usually 1).
                result = translations[pluralIndex];
            }
            // Reached both when no translation exists and when the chosen entry is null.
            if (result == null)
            {
                // Only index 0 maps to the singular default; any other index, whatever group it
                // stands for, gets the single plural default. With the default rule, a count of 1
                // gives index 0 and 0 or 5 give index 1.
                if (pluralIndex == 0)
                {
                    result = defaultSingularString;
                }
                else
                {
                    result = defaultPluralString;
                }
            }
            return result;
        }

        /// <summary>
        /// When overridden, gets an array of translations for the specified string; or if no translation exists, returns <see langword="false"/>.
        /// </summary>
        /// <param name="key">The string to translate.</param>
        /// <param name="translations">On success, the array of translations.</param>
        /// <returns>True if a translation exists; otherwise, False.</returns>
        protected virtual bool TryGetTranslations(string key, out string[] translations)
        {
            // The base class never has translations, so Default always returns the strings it is
            // given.
            translations = null;
            return false;
        }

        /// <summary>
        /// Gets a <see cref="string"/> representation of this instance.
        /// </summary>
        /// <returns>A formatted string.</returns>
        public override string ToString()
        {
            // For example a culture named en-US gives its display name followed by "(en-US)".
            return this.CultureInfo.DisplayName + " (" + this.CultureInfo.Name + ")";
        }
    }
}
