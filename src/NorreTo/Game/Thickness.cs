using System;

namespace NorreTo.Game
{
	/// <summary>
	/// The widths of the four sides of a frame: margins, paddings and scale-9 insets.
	/// </summary>
	public struct Thickness : IEquatable<Thickness>
	{
		public static readonly Thickness None = new Thickness(0f);

		/// <summary>
		/// Sides not given are zero, so a single side can be named (e.g. <c>new Thickness(top: 5)</c>).
		/// </summary>
		public Thickness(float left = 0f, float top = 0f, float right = 0f, float bottom = 0f)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>
		/// The same width on all four sides.
		/// </summary>
		public Thickness(float uniform)
			: this(uniform, uniform, uniform, uniform)
		{
		}

		public float Left { get; }

		public float Top { get; }

		public float Right { get; }

		public float Bottom { get; }

		/// <summary>
		/// Left plus right.
		/// </summary>
		public float Horizontal
		{
			get { return Left + Right; }
		}

		/// <summary>
		/// Top plus bottom.
		/// </summary>
		public float Vertical
		{
			get { return Top + Bottom; }
		}

		public static bool operator ==(Thickness left, Thickness right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Thickness left, Thickness right)
		{
			return !left.Equals(right);
		}

		public bool Equals(Thickness other)
		{
			return Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
		}

		public override bool Equals(object obj)
		{
			return obj is Thickness other && Equals(other);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Left, Top, Right, Bottom);
		}

		public override string ToString()
		{
			return FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");
		}
	}
}
