using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Microsoft.Xna.Framework;
using NorreTo.Diagnostics;
using NorreTo.Game.Controls;

namespace MatchSolitaire.Localization
{
    /// <summary>
    /// A translation read from the string table Content/Strings/{culture name}.json, an object
    /// that maps each English string to its forms: the singular first, then the plural forms in
    /// the order of the language's plural rule. A missing table leaves every string in English.
    /// </summary>
    internal sealed class ResourceTranslation : Translation
    {
        private Dictionary<string, string[]> _translations;

        internal ResourceTranslation(CultureInfo cultureInfo, Func<int, int> pluralRule, LineBreakMode lineBreakMode)
            : base(cultureInfo, pluralRule, lineBreakMode)
        {
        }

        /// <summary>
        /// Gets the path of the string table of a culture.
        /// </summary>
        internal static string GetTablePath(CultureInfo cultureInfo)
        {
            return FormattableString.Invariant($"Content/Strings/{cultureInfo.Name}.json");
        }

        protected override bool TryGetTranslations(string key, out string[] translations)
        {
            translations = null;
            if (key == null)
                return false;
            // The table is read on first use, so creating the translation costs nothing.
            if (_translations == null)
                _translations = ReadTable(GetTablePath(CultureInfo));
            if (!_translations.TryGetValue(key, out translations) || translations == null || translations.Length == 0)
            {
                translations = null;
                return false;
            }
            return true;
        }

        private static Dictionary<string, string[]> ReadTable(string path)
        {
            try
            {
                using (Stream stream = TitleContainer.OpenStream(path))
                {
                    var table = JsonSerializer.Deserialize<Dictionary<string, string[]>>(stream);
                    if (table != null)
                    {
                        // Every entry gets room for all plural indexes (0 to 2); a form not given
                        // stays null and falls back to the English default.
                        foreach (var key in new List<string>(table.Keys))
                        {
                            var forms = table[key];
                            if (forms != null && forms.Length < 3)
                            {
                                Array.Resize(ref forms, 3);
                                table[key] = forms;
                            }
                        }
                        return table;
                    }
                }
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is JsonException)
            {
                Trace.Write(2538716633u, $"No string table {path}: {ex.Message}");
            }
            return new Dictionary<string, string[]>();
        }
    }
}
