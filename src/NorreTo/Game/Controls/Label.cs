/*
 * Draws a text string through a TextDrawInfo rebuilt from the current font and text, and with
 * AutoSize it sizes the control to the measured text plus padding.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls;

public class Label : Control
{
	private FontAsset _font;

	private string _text;

	private TextDrawInfo _drawInfo;

	public bool AutoSize;

	public Thickness Padding;

	public FontAsset Font
	{
		get
		{
			return _font;
		}
		set
		{
			// A new font rebuilds the draw info and carries the current text into it.
			if (!(value == _font))
			{
				_font = value;
				_drawInfo = new TextDrawInfo(value)
				{
					Text = _text
				};
				if (AutoSize)
				{
					InvalidateLayout();
				}
			}
		}
	}

	public string Text
	{
		get
		{
			return _text;
		}
		set
		{
			if (!(value == _text))
			{
				_text = value;
				TextDrawInfo drawInfo = _drawInfo;
				// Until Font is set, text is only stored; assigning a font applies it.
				if (drawInfo != null)
				{
					drawInfo.Text = value;
					if (AutoSize)
					{
						InvalidateLayout();
					}
				}
			}
		}
	}

	public Origin TextOrigin { get; set; }

	/// <summary>
	/// Empty rectangle when no font has been set.
	/// </summary>
	public Rectangle TextRenderBounds => _drawInfo?.GetTextBounds(RenderBounds, TextOrigin, Scale) ?? default(Rectangle);

	public override void Measure()
	{
		base.Measure();
		if (AutoSize && _drawInfo != null)
		{
			// Measured text size plus padding, truncated to whole pixels.
			int x = (int)(_drawInfo.Measure.X + (float)Padding.Horizontal);
			int y = (int)(_drawInfo.Measure.Y + (float)Padding.Vertical);
			base.Size = new Size(x, y);
		}
	}

	public override void Draw(DrawContext context, GameTime gameTime)
	{
		base.Draw(context, gameTime);
		context.DrawText(_drawInfo, RenderBounds, ForegroundColor, TextOrigin);
	}
}
