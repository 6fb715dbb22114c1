/*
 * Holds an angle as radians, with degree conversion through MathHelper, addition, subtraction,
 * negation, and equality by exact float comparison.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// An angle, kept in radians; positive turns clockwise on screen (as SpriteBatch rotates).
	/// </summary>
	public struct Angle : IEquatable<Angle>
	{
		public static readonly Angle Zero = new Angle(0f);

		/// <summary>
		/// A quarter turn (90 degrees).
		/// </summary>
		public static readonly Angle QuarterCircle = new Angle(MathHelper.PiOver2);

		/// <summary>
		/// Values are never normalized. FromDegrees(450) keeps about 7.854 radians rather than
		/// wrapping to a quarter turn.
		/// </summary>
		private Angle(float radians)
		{
			Radians = radians;
		}

		public float Radians { get; }

		public float Degrees
		{
			// Converted on every read, since only radians are stored.
			get { return MathHelper.ToDegrees(Radians); }
		}

		public static Angle FromRadians(float radians)
		{
			return new Angle(radians);
		}

		public static Angle FromDegrees(float degrees)
		{
			return new Angle(MathHelper.ToRadians(degrees));
		}

		public static Angle operator +(Angle left, Angle right)
		{
			return new Angle(left.Radians + right.Radians);
		}

		public static Angle operator -(Angle left, Angle right)
		{
			return new Angle(left.Radians - right.Radians);
		}

		public static Angle operator -(Angle angle)
		{
			return new Angle(-angle.Radians);
		}

		/// <summary>
		/// Exact float comparison, so an angle built from degrees may not equal one built from the
		/// same angle in radians after rounding.
		/// </summary>
		public static bool operator ==(Angle left, Angle right)
		{
			return left.Radians == right.Radians;
		}

		public static bool operator !=(Angle left, Angle right)
		{
			return left.Radians != right.Radians;
		}

		public bool Equals(Angle other)
		{
			return Radians == other.Radians;
		}

		public override bool Equals(object obj)
		{
			return obj is Angle other && Equals(other);
		}

		public override int GetHashCode()
		{
			// Uses the same field as Equals, so equal angles hash equally.
			return Radians.GetHashCode();
		}
	}
}
