/*
 * Holds named fleet appearances, each a commander sprite, a background sprite and a colour, as a
 * Unity asset, and finds one by its name.
 */
using UnityEngine;
using Battleship.Data;

namespace Battleship.Style
{
    public class FleetStyle : ScriptableObject
    {
        [System.Serializable]
        public class Fleet
        {
            public string Name;
            public Sprite Commander;
            public Sprite Background;
            public Color32 Color;
        }

        public Fleet[] FleetElements;

        /// <summary>
        /// Returns the first element whose Name equals the argument by case-sensitive ordinal
        /// comparison. It returns null when none matches or the array is unset.
        /// </summary>
        public Fleet GetFleetStyleByName(string name)
        {
            if (FleetElements == null)
            {
                FENLEREN.Debugging.M.LogWarning("FleetStyle", "Fleet style array is null!");
                return null;
            }
            foreach (Fleet s in FleetElements)
            {
                if (s.Name == name)
                    return s;
            }
            return null;
        }
    }

}
