/*
 * Groups the user's language, music, effects, volume and rumble preferences into one serializable
 * value. The constructor takes them in field order.
 */
using UnityEngine;

namespace Battleship.Data
{
	[System.Serializable]
	public struct Settings
	{
		public string language;
		public bool music;
		public bool sfx;
		public float musicVolume;
		public float sfxVolume;
        public bool hdRumble;

		public Settings(string l, bool m, bool s, float mv, float sv, bool r)
		{
			language = l;
			music = m;
			sfx = s;
			musicVolume = mv;
			sfxVolume = sv;
            hdRumble = r;
		}
	}
}
