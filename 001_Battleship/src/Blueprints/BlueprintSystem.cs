using Battleship.Crates;
using Battleship.Data.Descriptor;
using FENLEREN;
using FENLEREN.Debugging;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Blueprints
{
    public class BlueprintSystem
    {
        /// <summary>
        /// Draws metadata.numPieces pieces. Unless validDuplicates is true, a piece already drawn
        /// is rejected and drawn again. A draw from a fleet with no piece of the rolled rarity is
        /// counted without a piece. The loop only ends once enough pieces are counted, so a pool of
        /// fewer distinct pieces than numPieces never terminates.
        /// </summary>
        public static List<Blueprint> GenerateBlueprintPieces(CrateMetadata metadata, string commander, bool validDuplicates = false)
        {
            List<Blueprint> blueprints = new List<Blueprint>();

            var numPiecesToGenerate = metadata.numPieces;

            List<string> excudeCommanders = new List<string>();
            // This commander is never picked at random. It can still be passed in explicitly as
            // commander.
            excudeCommanders.Add("CLA");

            while (numPiecesToGenerate > 0)
            {
                // The commander "all" means a new random commander is drawn for every piece.
                var commanderToGet = (commander != "all") ? commander : _GetRandomCommander(excudeCommanders);
                var blueprint = _GetRandomBlueprint(metadata, commanderToGet);

                // A null result means the fleet has no piece to give. It is counted all the same,
                // so a crate for such a commander ends with fewer pieces.
                if (blueprint != null)
                {
                    if (validDuplicates || !blueprints.Contains(blueprint))
                    {
                        blueprints.Add(blueprint);
                        --numPiecesToGenerate;
                    }
                } 
                else
                {
                    --numPiecesToGenerate;
                }
            }

            return blueprints;
        }

        private static string _GetRandomCommander(List<string> exclude)
        {
            var available        = Utils.GetAvailableCommanders();
            var index            = UnityEngine.Random.Range(0, available.Length);
            var commander        = available[index];

            if(exclude.Contains(commander))
            {
                // Redraws until a commander outside the exclude list comes up. If every available
                // commander is excluded, this recurses without end.
                return _GetRandomCommander(exclude);
            }

            return commander; 
        }


        public static List<Blueprint> GetAllBlueprintsCommander(string commander)
        { 
            List<Blueprint> blueprints = new List<Blueprint>();

            var fleet = Battleship.Data.DataStore.LoadFleetDesc(commander);
            if(fleet.blueprints != null)
            {
                foreach (var b in fleet.blueprints)
                {
                    if(b.blueprints != null)
                    {
                        blueprints.AddRange(b.blueprints.list);
                    }
                }
            }

            return blueprints;
        }

        public static Blueprint[] GetShipBlueprints(string shipId)
        {
            // The fleet id is taken from the first three characters of the ship id, so shorter ids
            // throw.
            var fleetId = shipId.Substring(0, 3);
            var desc = Battleship.Data.DataStore.LoadFleetDesc(fleetId);
            var ships = desc.blueprints;

            // Ship ids are compared lowercase. Only the fleet lookup above uses the original case.
            shipId = shipId.ToLower();
            for (int i = 0; i < ships.Length; ++i)
            {  
                if(ships[i].id == shipId)
                {
                    return ships[i].blueprints.list;
                }
            }
            
            return null; 
        }

        private static Blueprint _GetRandomBlueprint(CrateMetadata metadata, string commander)
        {
            M.Log("BlueprintSystem", "_GetRandomBlueprint: " + metadata.crateType + " " + commander);

            var fleet = Battleship.Data.DataStore.LoadFleetDesc(commander);
            if (fleet.blueprints != null)
            {
                return _GetBPPieceWithGivenRarity(_GetRandomBlueprintRarity(metadata.probabilities), fleet.blueprints);
            }

            return null;
        }

        private static Blueprint _GetBPPieceWithGivenRarity(Blueprint.RARITY rarity, ShipDesc[] ships)
        {
            var potentials = new List<Blueprint>();

            foreach (var ship in ships)
            {
                foreach (var bp in ship.blueprints.list)
                {
                    if (bp.rarity == rarity)
                    {
                        potentials.Add(bp);
                    }
                }
            }

            // If no piece has the chosen rarity, there is no piece to return.
            var index = Random.Range(0, potentials.Count);

            return potentials.Count > 0 ? potentials[index] : null;
        }

        /// <summary>
        /// Picks a rarity index from the probabilities array, which is expected to sum to about 1.
        /// </summary>
        private static Blueprint.RARITY _GetRandomBlueprintRarity(float[] probabilities)
        {
            var random = UnityEngine.Random.Range(0, 1f);
            var index  = 0;
            var sum    = 0f;
            for (int i = 0; i < probabilities.Length; ++i)
            {
                // Entries are compared cumulatively against the roll.
                var p = probabilities[i] + sum;
                sum = p;
                if (random <= p)
                {
                    index = i;
                    break;
                }
            }

            // When no entry matches, the index stays 0 and the result is the first rarity.
            return (Blueprint.RARITY)index;
        }
    }
}
