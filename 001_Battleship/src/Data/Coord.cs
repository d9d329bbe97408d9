/*
 * Integer grid coordinate with vector arithmetic and quarter-turn rotation. Equality and ordering
 * both use the packed hash ((y + 64) << 16) | (x + 64), so coordinates from -64 upward sort by
 * row, then by column. For example, (1,2) packs to 4325441.
 */
using System;
using UnityEngine;
namespace Battleship.Data
{
	[Serializable]
	public struct Coord : IComparable<Coord>
	{
		public enum Rotation
		{
			R0,
			R90,
			R180,
			R270,
			NUM
		}
		public static Coord UNINITIALISED = new Coord(64, 64);
		[SerializeField]
		public int x;
		[SerializeField]
		public int y;
		public int row => y;
		public int col => x;
		[SerializeField]
		public int this[int a]
		{
			get
			{
				switch (a)
				{
				case 0:
					return x;
				case 1:
					return y;
				default:
					throw new IndexOutOfRangeException();
				}
			}
		}
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			return ((Coord)obj).GetHashCode() == GetHashCode();
		}
		public override int GetHashCode()
		{
			// Adding 64 keeps components from -64 upward non-negative, so each one fits its own
			// 16-bit half.
			return ((y + 64) << 16) | (x + 64);
		}
		public int CompareTo(Coord other)
		{
			return GetHashCode().CompareTo(other.GetHashCode());
		}
		public int MagnitudeSquared()
		{
			return x * x + y * y;
		}
		public override string ToString()
		{
			return $"({x},{y})";
		}
		public Coord(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
		public static Coord operator +(Coord a, Coord b)
		{
			return new Coord(a.x + b.x, a.y + b.y);
		}
		public static Coord operator -(Coord a, Coord b)
		{
			return new Coord(a.x - b.x, a.y - b.y);
		}
		public static Coord operator *(Coord c, int multiplier)
		{
			return new Coord(c.x * multiplier, c.y * multiplier);
		}
		public static Coord operator /(Coord c, float divider)
		{
			// Each component is divided as a float and truncated toward zero, so (3,-3) / 2 gives
			// (1,-1).
			return new Coord((int)(c.x / divider), (int)(c.y / divider));
		}
		public static bool operator ==(Coord a, Coord b)
		{
			return a.Equals(b);
		}
		public static bool operator !=(Coord a, Coord b)
		{
			return !a.Equals(b);
		}
		public static Coord operator -(Coord a)
		{
			return new Coord(-a.x, -a.y);
		}
		/// <summary>
		/// Rotates by quarter turns counterclockwise in a y-up frame: R90 maps (1,0) to (0,1) and
		/// R270 maps it to (0,-1), while NUM returns the input unchanged.
		/// </summary>
		public static Coord operator *(Coord a, Rotation r)
		{
			switch (r)
			{
			case Rotation.R0:
				return a;
			case Rotation.R90:
				return new Coord(-a.y, a.x);
			case Rotation.R180:
				return new Coord(-a.x, -a.y);
			case Rotation.R270:
				return new Coord(a.y, -a.x);
			default:
				return a;
			}
		}
		public static Coord operator *(Rotation r, Coord a)
		{
			return a * r;
		}
	}
}
