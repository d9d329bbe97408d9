/*
 * Declares an empty class with no members in this namespace.
 */
using UnityEngine;
using DentedPixel;

namespace DentedPixel
{
	public class LeanDummy
	{
		
	}
}
