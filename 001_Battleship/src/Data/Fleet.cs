/*
 * Unity component whose Start and Update hooks are both empty.
 */
using UnityEngine;

namespace Battleship.Data
{
	public class Fleet : MonoBehaviour
	{
		void Start ()
		{
			
		}
		
		void Update ()
		{
			
		}
	}
}
