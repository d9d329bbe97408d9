/*
 * Serializable width and height pair that can also be indexed, 0 for w and 1 for h. Equality
 * compares the packed value (h << 16) | w, so it is exact only while w stays within 0 to 65535;
 * for example w 10 and h 10 pack to 655370.
 */
using System;
using UnityEngine;
namespace Battleship.Data
{
	[Serializable]
	public struct Bounds
	{
		[SerializeField]
		public int w;
		[SerializeField]
		public int h;
		public int this[int a]
		{
			get
			{
				switch (a)
				{
				case 0:
					return w;
				case 1:
					return h;
				default:
					throw new IndexOutOfRangeException();
				}
			}
		}
		public Bounds(int w, int h)
		{
			this.w = w;
			this.h = h;
		}
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			return ((Bounds)obj).GetHashCode() == GetHashCode();
		}
		public override int GetHashCode()
		{
			return (h << 16) | w;
		}
		public override string ToString()
		{
			return $"bounds[w:{w} h:{h}]";
		}
	}
}
