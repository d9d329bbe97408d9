/*
 * Holds a list of named arena appearances, each a preview sprite and a colour, as a Unity asset,
 * and finds one by its name.
 */
using UnityEngine;
using Battleship.Style;

namespace Battleship.Style
{
    public class ArenaStyle : ScriptableObject
    {
        [System.Serializable]
        public class Arena
        {
            public string Name;
            public Sprite Preview;
            public Color32 Color;
        }

        public Arena[] ArenaElements;

        /// <summary>
        /// Linear search using case-sensitive ordinal string equality. The first element with a
        /// matching Name wins. Null comes back when nothing matches or the array is unset.
        /// </summary>
        public Arena GetArenaStyleByName(string name)
        {
            if(ArenaElements == null)
            {
                FENLEREN.Debugging.M.LogWarning("ArenaStyle","Arena style array is null!");
                return null;
            }
            foreach (Arena s in ArenaElements)
            {
                if (s.Name == name)
                    return s;
            }
            return null;
        }
    }

}
