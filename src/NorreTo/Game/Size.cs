using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A width and height in whole units (pixels or scene units).
	/// </summary>
	public struct Size : IEquatable<Size>
	{
		public static readonly Size Empty = new Size(0, 0);

		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		/// <summary>
		/// A square size.
		/// </summary>
		public Size(int size)
			: this(size, size)
		{
		}

		public int Width { get; }

		public int Height { get; }

		/// <summary>
		/// The size as a point (X = Width, Y = Height), e.g. for the size of a Rectangle.
		/// </summary>
		public static implicit operator Point(Size size)
		{
			return new Point(size.Width, size.Height);
		}

		public static bool operator ==(Size left, Size right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Size left, Size right)
		{
			return !left.Equals(right);
		}

		public bool Equals(Size other)
		{
			return Width == other.Width && Height == other.Height;
		}

		public override bool Equals(object obj)
		{
			return obj is Size other && Equals(other);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Width, Height);
		}

		public override string ToString()
		{
			return FormattableString.Invariant($"{Width}x{Height}");
		}
	}
}
