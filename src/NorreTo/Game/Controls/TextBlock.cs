/*
 * Wraps a string into lines that fit the control's width minus its horizontal padding, sizes the
 * control's height to those lines, and draws them. Changing the font, text, line spacing, padding
 * or size calls InvalidateLayout. Measure then breaks the text at spaces and newlines or at any
 * code point, depending on LineBreakMode, and caches one draw info per line. It sets the height to
 * the sum of line heights scaled by LineSpacing plus vertical padding. Draw only reads the lines
 * cached by the last Measure, places the block vertically by TextOrigin.Y, and draws an offset
 * shadow pass first when ShadowColor is set.
 */
using Microsoft.Xna.Framework;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorreTo.Game.Controls
{
    public sealed class TextBlock : Control
    {
        private FontAsset _font;
        private string _text;
        /// <summary>
        /// Lines produced by the last Measure. This is null when the text is null or empty, which
        /// makes Draw return without drawing anything.
        /// </summary>
        private TextDrawInfo[] _lineDrawInfos;
        private float _lineSpacing = 1f;
        private Thickness _padding = Thickness.None;

        /// <summary>
        /// Shift of the shadow pass relative to the main text: 2 pixels right and 2 pixels down.
        /// </summary>
        private readonly Vector2 ShadowOffset = new Vector2(2f, 2f);

        // Properties
        public FontAsset Font
        {
            get => _font;
            set
            {
                // Assigning an equal font returns early, so a redundant assignment does not force
                // a relayout.
                if (value == _font) return;
                _font = value;
                InvalidateLayout();
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // Strings compare by value here, so setting identical text does not trigger a
                // relayout.
                if (value == _text) return;
                _text = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Only Y places the block vertically within the padded area. X is handed to DrawText as
        /// each line's horizontal origin.
        /// </summary>
        public Origin TextOrigin { get; set; }

        public float LineSpacing
        {
            get => _lineSpacing;
            set
            {
                // Unlike Font and Text, there is no equality check, so every assignment
                // invalidates layout.
                _lineSpacing = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// The default Color value turns the shadow pass off in Draw.
        /// </summary>
        public Color ShadowColor { get; set; }

        public Thickness Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Read only by Measure: Any breaks between any two code points, and every other value
        /// breaks at spaces and newlines. Changing it does not invalidate layout by itself.
        /// </summary>
        public LineBreakMode LineBreakMode { get; set; }

        protected internal override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // A new width moves the wrap points, so the lines and height must be recomputed.
            InvalidateLayout();
        }

        /// <summary>
        /// Greedy word wrap. Characters collect into the current word until a space or newline. The
        /// word then joins the current line if the line width plus one space plus the word fits
        /// lineWidth; otherwise the line is emitted and the word starts a new one. A word is never
        /// split. A null font returns an empty array.
        /// </summary>
        private static TextDrawInfo[] GetWhitespaceBreakLineDrawInfos(
            string text, FontAsset font, int lineWidth)
        {
            var result = new List<TextDrawInfo>();
            if (font != null)
            {
                var currentLineBuilder = new StringBuilder();
                var stringBuilder = new StringBuilder();
                // Width and height of the text already in currentLineBuilder. The width is what
                // the fit test compares against.
                var previousSize = Vector2.Zero;
                Vector2 spaceSize = font.MeasureString(" ");

                int codepoint;
                // Runs one position past the end and treats it as a space, so the last word goes
                // through the same flush path as every other word.
                for (int i = 0; i <= text.Length; i++)
                {
                    if (i < text.Length)
                    {
                        // The low half of a surrogate pair was already handled together with its
                        // high half, both for the code point and for the append below.
                        if (char.IsLowSurrogate(text, i)) continue;
                        codepoint = char.ConvertToUtf32(text, i);
                    }
                    else
                        codepoint = ' ';

                    if (codepoint == ' ' || codepoint == '\n')
                    {
                        if (stringBuilder.Length > 0)
                        {
                            var subtextSize = font.MeasureString(stringBuilder);
                            // No separating space is counted before a line's first word. Example
                            // with lineWidth 100, a 60 px line and a 5 px space: a 30 px word
                            // gives 95 and fits, while a 40 px word gives 105 and starts a new
                            // line.
                            float spaceWidth = currentLineBuilder.Length == 0 ? 0 : spaceSize.X;
                            if (previousSize.X + spaceWidth + subtextSize.X <= lineWidth)
                            {
                                if (currentLineBuilder.Length > 0)
                                    currentLineBuilder.Append(' ');
                                currentLineBuilder.Append(stringBuilder);
                                previousSize = new Vector2(
                                    previousSize.X + spaceWidth + subtextSize.X,
                                    Math.Max(previousSize.Y, subtextSize.Y));
                            }
                            else
                            {
                                result.Add(new TextDrawInfo(font)
                                {
                                    Text = currentLineBuilder.ToString()
                                });
                                currentLineBuilder.Length = 0;
                                currentLineBuilder.Append(stringBuilder);
                                previousSize = subtextSize;
                            }
                            stringBuilder.Length = 0; // Clear contents
                        }

                        // A newline ends the current line. If that line is empty, CreateEmptyLine
                        // gets half the font's line spacing (30 gives 15), so blank lines are
                        // shorter than text lines.
                        if (codepoint == '\n')
                        {
                            if (currentLineBuilder.Length == 0)
                                result.Add(TextDrawInfo.CreateEmptyLine(font, (int)(font.LineSpacing * 0.5f)));
                            else
                                result.Add(new TextDrawInfo(font)
                                {
                                    Text = currentLineBuilder.ToString()
                                });
                            currentLineBuilder.Length = 0;
                            previousSize = Vector2.Zero;
                        }
                        continue;
                    }

                    // Carriage returns are dropped, so CRLF acts as a single newline.
                    if (codepoint == '\r') continue;

                    // A high surrogate appends two chars, keeping whole code points inside the
                    // word.
                    stringBuilder.Append(text, i, char.IsHighSurrogate(text[i]) ? 2 : 1);
                }
                // The trailing sentinel space has already moved the last word into the line, so
                // only the line itself remains to flush.
                if (currentLineBuilder.Length > 0)
                    result.Add(new TextDrawInfo(font)
                    {
                        Text = currentLineBuilder.ToString()
                    });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Character wrap. Each code point is measured alone, and the widths are summed. When
        /// adding a character would exceed lineWidth, the line so far is emitted and that character
        /// starts the next line. Newlines and carriage returns are handled as in the whitespace
        /// mode. A null font returns an empty array.
        /// </summary>
        private static TextDrawInfo[] GetAnyBreakLineDrawInfos(string text, FontAsset font, int lineWidth)
        {
            var result = new List<TextDrawInfo>();
            if (font != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                var currentWidth = 0f;

                foreach (int codepoint in UnicodeExtensions.GetUnicodeCodePoints(text))
                {
                    // Turns the code point back into a string so it can be measured and appended
                    // whole.
                    string characterText = UnicodeExtensions.GetUtf8String(codepoint);
                    switch (characterText)
                    {
                        default:
                            var currentCharacterWidth = font.MeasureString(characterText).X;
                            // Example: lineWidth 50 with 20 px characters. Two characters reach
                            // 40; the third would make 60, so the first two are emitted and the
                            // new line starts at width 20.
                            if (currentWidth + currentCharacterWidth > lineWidth)
                            {
                                result.Add(new TextDrawInfo(font)
                                {
                                    Text = stringBuilder.ToString()
                                });
                                stringBuilder.Clear();
                                stringBuilder.Append(characterText);
                                currentWidth = currentCharacterWidth;
                            }
                            else
                            {
                                currentWidth += currentCharacterWidth;
                                stringBuilder.Append(characterText);
                            }
                            break;

                        case "\n":
                            // The height of the terminating line depends on whether anything is drawn
                            if (stringBuilder.Length == 0)
                                result.Add(TextDrawInfo.CreateEmptyLine(
                                    font, (int)(font.LineSpacing * 0.5f)));
                            else
                            {
                                result.Add(new TextDrawInfo(font)
                                {
                                    Text = stringBuilder.ToString()
                                });
                                stringBuilder.Clear();
                                // Width resets only when text was emitted; an empty line already
                                // has width zero.
                                currentWidth = 0f;
                            }
                            break;

                        case "\r":
                            break;
                    }
                }
                if (stringBuilder.Length > 0)
                {
                    result.Add(new TextDrawInfo(font)
                    {
                        Text = stringBuilder.ToString()
                    });
                    stringBuilder.Clear();
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Width is taken as given; only the height is computed from the wrapped lines.
        /// </summary>
        public override void Measure()
        {
            base.Measure();
            // Null or empty text clears the cached lines and sets the height to zero, padding
            // included.
            if (string.IsNullOrEmpty(_text))
            {
                _lineDrawInfos = null;
                Size = new Size(Size.Width, 0);
                return;
            }

            TextDrawInfo[] lineInfos;
            if (LineBreakMode == LineBreakMode.Any)
                lineInfos = GetAnyBreakLineDrawInfos(
                    _text, _font, (int)(Size.Width - Padding.Horizontal));
            else
                lineInfos = GetWhitespaceBreakLineDrawInfos(
                    _text, _font, (int)(Size.Width - Padding.Horizontal));
            _lineDrawInfos = lineInfos;

            float ls = _lineSpacing;
            float height = 0f;
            foreach (var lineInfo in lineInfos)
            {
                // Each line contributes its measured height times LineSpacing; three 20 px lines
                // at 1.5 give 90.
                height += lineInfo.Measure.Y * ls;
            }
            // Adding 0.5 before the cast rounds to the nearest pixel. Example: height 89.6 plus
            // vertical padding 10 gives 100.1, which becomes 100.
            Size = new Size(Size.Width, (int)(height + 0.5 + _padding.Vertical));
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (_lineDrawInfos == null)
                return;

            float ls = _lineSpacing;
            var lineInfos = _lineDrawInfos;
            Size bounds = Size;
            Origin textOrigin = TextOrigin;
            float height = 0f;

            // Recomputes the same block height Measure used, so the vertical offset below matches
            // the measured size.
            foreach (var lineInfo in lineInfos)
            {
                height += lineInfo.Measure.Y * ls;
            }
            // Lines are stacked by hand, so the vertical origin passed per line stays 0 and only
            // TextOrigin.X affects placement within each line rectangle.
            Origin origin = new Origin(textOrigin.X, 0f);
            if (ShadowColor != default(Color))
            {
                // The shadow is drawn first so the main text paints over it. Its rectangle equals
                // the main one shifted by ShadowOffset.
                Rectangle textBounds = new Rectangle(
                (int)(Padding.Left + ShadowOffset.X),
                (int)(Padding.Top + textOrigin.Y * (bounds.Height - Padding.Vertical - height) + ShadowOffset.Y),
                (int)(bounds.Width - Padding.Horizontal), (int)height);
                foreach (var lineInfo in lineInfos)
                {
                    // Each line gets a rectangle as tall as its scaled height, truncated to whole
                    // pixels. The next line starts at that rectangle's bottom.
                    textBounds.Height = (int)(ls * lineInfo.Measure.Y);
                    context.DrawText(lineInfo, textBounds, ShadowColor, origin);
                    textBounds.Y = textBounds.Bottom;
                }
            }

            {
                // TextOrigin.Y spreads the leftover height: 0 sits at the top padding, 1 at the
                // bottom, 0.5 centres. Example: height 100, vertical padding 20 and text height 50
                // leave 30 free; Y 0.5 moves the block down 15.
                Rectangle textBounds = new Rectangle(
                (int)Padding.Left,
                (int)(Padding.Top + textOrigin.Y * (bounds.Height - Padding.Vertical - height)),
                (int)(bounds.Width - Padding.Horizontal), (int)height);
                foreach (var lineInfo in lineInfos)
                {
                    textBounds.Height = (int)(ls * lineInfo.Measure.Y);
                    context.DrawText(lineInfo, textBounds, ForegroundColor, origin);
                    textBounds.Y = textBounds.Bottom;
                }
            }
        }
    }
}
