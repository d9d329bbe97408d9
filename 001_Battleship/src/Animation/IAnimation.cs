/*
 * Contract for an animation that plays with arguments, then calls back.
 */
using System;

namespace Battleship.Animation
{
	public interface IAnimation
	{
		void Play(Action callback, params object[] args);
	}
}
