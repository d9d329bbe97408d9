/*
 * Maps a serialized one-letter rarity code to a RARITY value with fixed points and cost, all
 * filled in by Resolve.
 */
namespace Battleship.Data.Descriptor {
    using System;
    using UnityEngine;


    [Serializable]
    public class Blueprint {
        [SerializeField]
        public string id;
        public int points { get; private set; }

        public int cost { get; private set; }

        [SerializeField]
        public string rarity_;

        public enum RARITY {
            COMMON,
            UNCOMMON,
            RARE
        }

        [NonSerialized]
        public RARITY rarity;

        /// <summary>
        /// Anything other than "C" or "U", null included, falls through to RARE (20 points, cost
        /// 40). Until this runs, points and cost stay 0 and rarity stays COMMON.
        /// </summary>
        public void Resolve() {
            if (rarity_ == "C") {
                rarity = RARITY.COMMON;
                points = 5;
                cost = 10;
            }
            else if (rarity_ == "U") {
                rarity = RARITY.UNCOMMON;
                points = 10;
                cost = 20;
            }
            else {
                rarity = RARITY.RARE;
                points = 20;
                cost = 40;
            }
        }
    }
}
