/*
 * A value type for integer grid cells with arithmetic, equality and hashing, so it can be used as
 * a dictionary key or compared directly.
 */
using System;

namespace PearlsPeril
{
	/// <summary>
	/// A cell position on the island grid.
	/// </summary>
	[Serializable]
	public struct IntVector2 : IEquatable<IntVector2>
	{
		public int x;
		public int y;

		public static readonly IntVector2 zero = new IntVector2(0, 0);
		public static readonly IntVector2 one = new IntVector2(1, 1);
		public static readonly IntVector2 up = new IntVector2(0, 1);
		public static readonly IntVector2 right = new IntVector2(1, 0);

		public IntVector2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Rounds down, so a point left of or below cell 0 falls outside the grid.
		/// </summary>
		public IntVector2(float x, float y) : this((int)Math.Floor(x), (int)Math.Floor(y))
		{
		}

		/// <summary>
		/// Swaps the coordinates, for example (2, 5) becomes (5, 2).
		/// </summary>
		public IntVector2 YX
		{
			get { return new IntVector2(y, x); }
		}

		/// <summary>
		/// Changes this struct in place and uses the same bounds for both axes.
		/// </summary>
		public void Clamp(int min, int max)
		{
			x = Math.Max(min, Math.Min(max, x));
			y = Math.Max(min, Math.Min(max, y));
		}

		public static IntVector2 operator +(IntVector2 a, IntVector2 b)
		{
			return new IntVector2(a.x + b.x, a.y + b.y);
		}

		public static IntVector2 operator -(IntVector2 a, IntVector2 b)
		{
			return new IntVector2(a.x - b.x, a.y - b.y);
		}

		public static IntVector2 operator *(IntVector2 a, int factor)
		{
			return new IntVector2(a.x * factor, a.y * factor);
		}

		public static IntVector2 operator /(IntVector2 a, int divisor)
		{
			// Integer division rounds toward zero, unlike the float constructor, so (-3, 5) / 2
			// gives (-1, 2).
			return new IntVector2(a.x / divisor, a.y / divisor);
		}

		public static bool operator ==(IntVector2 a, IntVector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(IntVector2 a, IntVector2 b)
		{
			return !(a == b);
		}

		public bool Equals(IntVector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is IntVector2 && this == (IntVector2)obj;
		}

		public override int GetHashCode()
		{
			// Each coordinate is scaled by a different factor before the xor, so (1, 0) and (0, 1)
			// do not hash to the same value.
			return x * 73856093 ^ y * 19349663;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", x, y);
		}
	}
}
