using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using NorreTo.Game.Controls;
using MatchSolitaire.Localization;

namespace MatchSolitaire.ViewModel
{
    static class LocalizableString
    {
        #region Public Properties

        /// <summary>
        ///     Get the culture information to determine how to format or interpret text.
        /// </summary>
        internal static CultureInfo CurrentCulture => Translation.Current.CultureInfo;

        /// <summary>
        ///     Get the line break mode used for determining character widths and text measurements.
        /// </summary>
        internal static LineBreakMode LineBreakMode => Translation.Current.LineBreakMode;

        #endregion

        #region Public Methods

        /// <summary>
        /// Format the time remaining to display to the user.
        /// </summary>
        internal static string FormatTimeRemaining(TimeSpan timeRemaining)
        {
            // Each format is picked by magnitude. 1 day 2 h gives "1.02:00:00", 5 min gives
            // "05:00", and anything under one second (including negative values) gives "00:00".
            if (timeRemaining.TotalDays >= 1)
                return timeRemaining.ToString(@"d\.hh\:mm\:ss", CultureInfo.InvariantCulture);

            if (timeRemaining.TotalHours >= 1)
                return timeRemaining.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

            if (timeRemaining.TotalSeconds >= 1)
                return timeRemaining.ToString(@"mm\:ss", CultureInfo.InvariantCulture);

            return "00:00";
        }

        /// <summary>
        ///     Convert a string to uppercase using the culture.
        /// </summary>
        internal static string ToUpper(string text)
        {
            // Uppercases using the rules of the active translation's culture, not the device
            // culture.
            return Translation.Current.CultureInfo.TextInfo.ToUpper(text);
        }

        /// <summary>
        ///     Extension method that is used to identify that a string will be localized at some other location.
        /// </summary>
        /// <remarks>
        ///     This is used to mark a string as "localizable" so that we can search the codebase for
        ///     this method to identify stray strings that should be localized. This method does not
        ///     do any actual localization.
        /// </remarks>
#nullable enable annotations
        internal static string WillLocalize(this string localizable) => localizable;

        /// <summary>
        ///     Extension method to localize a string if it failed to localize before.
        /// </summary>
        /// <remarks>
        ///     Use this only to identify strings that did not localize when this method is called
        ///     but we expect them to be localized when this method is called at runtime.
        /// </remarks>
        internal static string DidLocalize(this string localizable) => LocalizeString(localizable);

        /// <summary>
        ///     Extension method to get the localized version of a string.
        /// </summary>s
        internal static string Localize(this string localizable) => LocalizeString(localizable);

        /// <summary>
        ///     Get the plural localized version of the string.
        /// </summary>s
        internal static string LocalizePlural(string singular, string plural, int count)
            => LocalizePluralString(singular, plural, count);

        /// <summary>
        ///     Return the formatted text using the localized string as the format.
        /// </summary>
        internal static string Formattable(FormattableString formattable)
        {
            // The format string itself is translated first and then filled with the original
            // arguments. Translations must therefore keep the same placeholder indices.
            return string.Format(Translation.Current.CultureInfo,
                LocalizeString(formattable.Format), formattable.GetArguments());
        }

        /// <summary>
        ///     Return the formatted plural text using the localized string as the format.
        /// </summary>
        internal static string FormattablePlural(FormattableString singular, FormattableString plural, int count)
        {
            // The singular's arguments are used for both forms, so the plural format must
            // reference the same argument list.
            string format = LocalizePluralString(singular.Format, plural.Format, count);
            return string.Format(Translation.Current.CultureInfo, format, singular.GetArguments());
        }

        internal static string FormatPlural(this string singular, string plural, int count)
        {
            string format = LocalizePluralString(singular, plural, count);
            // The count is the only argument, passed as {0}. A plural format such as "{0} coins"
            // gets 3 and yields "3 coins".
            return string.Format(Translation.Current.CultureInfo, format, count);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get the localized version of the string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string LocalizeString(string localizable) =>
            Translation.Current.GetTranslationOrDefault(localizable);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string LocalizePluralString(string singular, string plural, int count) =>
            Translation.Current.GetTranslationOrDefault(singular, plural, count);

        #endregion
    }
}
