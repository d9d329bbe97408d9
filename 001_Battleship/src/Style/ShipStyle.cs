/*
 * Chooses how ships are drawn for a given cell size. GetStyle starts from a scaled copy of
 * defaultStyle and replaces it with a scaled copy of the first override whose rules match the cell
 * size. A style matches when any of its rules has a value at or above the cell size.
 */
using System;
using UnityEngine;
    
namespace Battleship.Style
{
    public class ShipStyle : ScriptableObject
    {
        [Serializable]
        public class Style
        {
            [Serializable]
            public class Rule
            {
                public enum Type
                {
                    CELL_SIZE_SMALLER_THEN
                }

                public Type m_RuleType;
                public float m_Value;

                public bool Check(float cellSize)
                {
                    // The comparison is inclusive: with m_Value 40, a cell size of exactly 40
                    // matches.
                    if (cellSize <= m_Value)
                    {
                        return true;
                    }

                    return false;
                }
            }

            public Rule[] rules;
    
            public bool showImage = true;
            public Color32 fillColour = Color.blue;
            public Color32 outlineColour = Color.white;
            public float outlineThickness = 1;
            public float outlineOffset;
            public float outlineDottedRatio = 1F;
            public float outlineDottedNum;
            public Color32 cellOutlineColour = Color.white;
            public float cellOutlineThickness;

            public Color32 crosshairColour = Color.white;
            public float crosshairLength;
            public float crosshairThickness;
            public bool crosshairClip;

            public Style()
            {
                
            }

            /// <summary>
            /// Multiplies sizes (thicknesses, offset, crosshair length) by scale and copies
            /// colours, flags and dotted settings unchanged. The rules array is shared rather than
            /// copied. For example, outlineThickness 2 at scale 1.5 becomes 3.
            /// </summary>
            public Style(Style other, float scale)
            {
                rules = other.rules;
                showImage = other.showImage;
                fillColour = other.fillColour;
                outlineColour = other.outlineColour;
                outlineThickness = other.outlineThickness*scale;
                outlineOffset = other.outlineOffset * scale;
                outlineDottedRatio = other.outlineDottedRatio;
                outlineDottedNum = other.outlineDottedNum;
                cellOutlineColour = other.cellOutlineColour;
                cellOutlineThickness = other.cellOutlineThickness * scale;

                crosshairColour = other.crosshairColour;
                crosshairLength = other.crosshairLength * scale;
                crosshairThickness = other.crosshairThickness * scale;
                crosshairClip = other.crosshairClip;
            }

            /// <summary>
            /// Returns true if any rule matches; a style with an empty rules array never matches.
            /// </summary>
            public bool Check(float cellSize)
            {
                for (int i = 0; i < rules.Length; i++)
                {
                    if (rules[i].Check(cellSize))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public Style defaultStyle;
        public Style[] overrides = new Style[0];

        public Style GetStyle(float cellSize, float scale)
        {
            Style returnStyle = new Style(defaultStyle, scale);

            // Override order matters: with overrides at 40 and 60 and a cell size of 50, the first
            // fails and the second is used. With no overrides, the scaled default is returned.
            for (int i = 0; i < overrides.Length; i++)
            {
                if (overrides[i].Check(cellSize))
                {
                    returnStyle = new Style(overrides[i], scale);
                    break;
                }
            }

            return returnStyle;
        }
    }
}
