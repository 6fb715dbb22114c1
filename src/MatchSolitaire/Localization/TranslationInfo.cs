using System;
using System.Globalization;
using NorreTo.Game.Controls;

namespace MatchSolitaire.Localization
{
    /// <summary>
    /// Describes one language the game offers (de, en, es, fr, ru, zh-Hans): its culture, the name
    /// it is listed under, its plural rule and line breaking, and how to create its translation.
    /// </summary>
    internal sealed class TranslationInfo
    {
        #region Languages

        private static readonly TranslationInfo[] Languages =
        {
            new TranslationInfo("de", OneOrOther, LineBreakMode.Whitespace),
            new TranslationInfo("en-US", OneOrOther, LineBreakMode.Whitespace),
            new TranslationInfo("es", OneOrOther, LineBreakMode.Whitespace),
            new TranslationInfo("fr", ZeroOrOneOrOther, LineBreakMode.Whitespace),
            new TranslationInfo("ru", Russian, LineBreakMode.Whitespace),
            new TranslationInfo("zh-Hans", Other, LineBreakMode.Any),
        };

        /// <summary>
        /// English is the language the strings are written in.
        /// </summary>
        private static TranslationInfo English => Languages[1];

        #endregion

        #region Plural rules

        // Index 0 is the singular, 1 'everything else', 2 the Russian 'few' form.
        private static int OneOrOther(int n) => n == 1 ? 0 : 1;

        private static int ZeroOrOneOrOther(int n) => n == 0 || n == 1 ? 0 : 1;

        private static int Other(int n) => 1;

        private static int Russian(int n)
        {
            int mod10 = Math.Abs(n) % 10;
            int mod100 = Math.Abs(n) % 100;
            if (mod10 == 1 && mod100 != 11)
                return 0;
            if (mod10 >= 2 && mod10 <= 4 && (mod100 < 12 || mod100 > 14))
                return 2;
            return 1;
        }

        #endregion

        private readonly Func<int, int> _pluralRule;
        private readonly LineBreakMode _lineBreakMode;

        private TranslationInfo(string cultureName, Func<int, int> pluralRule, LineBreakMode lineBreakMode)
            : this(new CultureInfo(cultureName), pluralRule, lineBreakMode, true)
        {
        }

        private TranslationInfo(CultureInfo cultureInfo, Func<int, int> pluralRule, LineBreakMode lineBreakMode, bool supportsAutoSelection)
        {
            CultureInfo = cultureInfo;
            _pluralRule = pluralRule;
            _lineBreakMode = lineBreakMode;
            SupportsAutoSelection = supportsAutoSelection;
        }

        #region Properties

        public CultureInfo CultureInfo { get; }

        /// <summary>
        /// Gets whether this language may be chosen from the device's culture when the player has
        /// chosen none; false for the English fallback of a language the game does not offer.
        /// </summary>
        public bool SupportsAutoSelection { get; }

        /// <summary>
        /// Gets the language's name in itself, capitalized, e.g. "Deutsch" or "Français".
        /// </summary>
        public string NativeName
        {
            get
            {
                // A specific culture (en-US) is listed under its language (English).
                string name = CultureInfo.IsNeutralCulture ? CultureInfo.NativeName : CultureInfo.Parent.NativeName;
                if (string.IsNullOrEmpty(name))
                    return CultureInfo.Name;
                return CultureInfo.TextInfo.ToUpper(name.Substring(0, 1)) + name.Substring(1);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the language for a culture name, or for the device's culture when the name is
        /// null (no saved choice). A culture matches its language (de-AT gives de, zh-CN gives
        /// zh-Hans); a language the game does not offer gives English, without auto-selection.
        /// </summary>
        public static TranslationInfo FromCultureName(string cultureName)
        {
            CultureInfo cultureInfo;
            try
            {
                cultureInfo = cultureName != null ? new CultureInfo(cultureName) : CultureInfo.CurrentUICulture;
            }
            catch (CultureNotFoundException)
            {
                cultureInfo = CultureInfo.InvariantCulture;
            }

            foreach (var info in Languages)
            {
                if (string.Equals(info.CultureInfo.Name, cultureInfo.Name, StringComparison.OrdinalIgnoreCase))
                    return info;
            }
            foreach (var info in Languages)
            {
                if (info.CultureInfo.TwoLetterISOLanguageName == cultureInfo.TwoLetterISOLanguageName)
                    return info;
            }

            var english = English;
            return new TranslationInfo(english.CultureInfo, english._pluralRule, english._lineBreakMode, false);
        }

        /// <summary>
        /// Creates the translation of this language. English, the language of the strings
        /// themselves, is <see cref="Translation.Default"/>.
        /// </summary>
        public Translation CreateTranslation()
        {
            if (CultureInfo.Name == Translation.Default.CultureInfo.Name)
                return Translation.Default;
            return new ResourceTranslation(CultureInfo, _pluralRule, _lineBreakMode);
        }

        public override string ToString() => CultureInfo.Name;

        #endregion
    }
}
