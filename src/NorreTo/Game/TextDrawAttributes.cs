using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Per-glyph colours for one drawn string: MoveNext steps to the next glyph's colour, and the
    /// last colour holds for the glyphs past the end of the list.
    /// </summary>
    public sealed class TextDrawAttributes
    {
        readonly List<Color> _colors = new List<Color>();
        int _index = -1;

        public TextDrawAttributes(IEnumerable<Color> colors)
        {
            if (colors == null)
                throw new ArgumentNullException(nameof(colors));
            _colors.AddRange(colors);
        }

        public Color Color
        {
            get
            {
                if (_colors.Count == 0)
                    return Color.White;
                return _colors[Math.Min(Math.Max(_index, 0), _colors.Count - 1)];
            }
        }

        public void Reset()
        {
            _index = -1;
        }

        public bool MoveNext()
        {
            _index++;
            return _index < _colors.Count;
        }
    }
}
