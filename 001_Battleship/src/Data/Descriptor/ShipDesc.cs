/*
 * Holds a ship as serialisable data: compartment descriptors keyed by coord, ability descriptors
 * and optional blueprints. Lookups find a compartment by coord or by index and count how many
 * ability entries share an id. Normalise shifts every compartment coord so the centre of the
 * bounding box lands on (0,0), and Resolve runs it before resolving the blueprints. The two
 * CreateShipInstance overloads build a Ship with one compartment and one ability for each
 * descriptor entry, in the same order, and then normalise it.
 */
using System;
using UnityEngine;

namespace Battleship.Data.Descriptor
{
    [Serializable]
    public class ShipDesc
    {
        [SerializeField] public string id;
        [SerializeField] public ShipCompartmentDesc[] compartments;
        [SerializeField] public int slot = -1;
        /// <summary>
        /// Starts as an empty array so the ability loops below still work when the data lists no
        /// abilities.
        /// </summary>
        [SerializeField] public AbilityDesc[] abilities = new AbilityDesc[0];

        [SerializeField] public Blueprints blueprints;

        /// <summary>
        /// Allow direct access to the compartment by Coordinate
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ShipCompartmentDesc this[Coord id]
        {
            // Linear search comparing ids with ==; returns the first match, or null when no
            // compartment has that coord.
            get
            {
                for (int i = 0; i < compartments.Length; ++i)
                    if (compartments[i].id == id)
                        return compartments[i];

                return null;
            }
        }

        public ShipCompartmentDesc this[int i]
        {
            // Indexes the array directly, so an index out of range throws.
            get { return compartments[i]; }
        }

        public int GetCountForAbility(AbilityDesc desc)
        {
            return GetCountForAbility(desc.id);
        }

        /// <summary>
        /// Counts every entry with that id, so a ship that lists an ability twice reports 2.
        /// </summary>
        public int GetCountForAbility(string id)
        {
            int count = 0;
            for (int i = 0; i < abilities.Length; i++)
            {
                if (abilities[i].id == id)
                {
                    count++;
                }
            }

            return count;
        }


        /// <summary>
        /// With no compartments, min stays at Int32.MaxValue and max at Int32.MinValue.
        /// </summary>
        public void CalculateMinMaxCoord(out Coord min, out Coord max)
        {
            min = new Coord(Int32.MaxValue, Int32.MaxValue);
            max = new Coord(Int32.MinValue, Int32.MinValue);

            for (int i = 0; i < compartments.Length; ++i)
            {
                Coord cmpt = compartments[i].id;
                min.x = Math.Min(min.x, cmpt.x);
                min.y = Math.Min(min.y, cmpt.y);

                max.x = Math.Max(max.x, cmpt.x);
                max.y = Math.Max(max.y, cmpt.y);
            }
        }

        /// <summary>
        /// Normalises the ship with the 0, 0 as the centre coordinate for the body such that the bounds of the boddy falls within the limits [-elem, +elem].
        /// If the number of elements in each dimension is even, the +elem takes the +1 element. "x" denotes the centre "|" denotes the boundary of the bounds.
        /// Example, for a row with 3 elements
        ///     |_|_|_|
        ///     |[x--]|         
        ///  ->  |-1|0|1|    
        ///      
        /// Example, for a row with 4 elements.
        ///     |_|_|_|_|
        ///     |[-x--]|
        ///  ->  |-1|0|1|2| 
        /// </summary>
        public void Normalise()
        {
            Coord min, max;
            CalculateMinMaxCoord(out min, out max);

            // Example: x values 2 to 5 give 2 + floor(3/2) = 3 and become -1 to 2; values 4 to 6
            // give 5 and become -1 to 1, matching the summary.
            Coord centerOfGravity = new Coord(
                min.x + (int) Math.Floor((max.x - min.x) / 2.0),
                min.y + (int) Math.Floor((max.y - min.y) / 2.0));

            // When the centre is already (0,0), the loop is skipped.
            if (centerOfGravity.x != 0 || centerOfGravity.y != 0)
            {
                for (int i = 0; i < compartments.Length; ++i)
                    compartments[i].id -= centerOfGravity;
            }
        }

        /// <summary>
        /// Normalises the ship and ensures states are resovled
        /// </summary>
        public void Resolve()
        {
            Normalise();

            // Blueprints are optional; without them only normalisation happens.
            if (blueprints != null)
                blueprints.Resolve();
        }

        /// <summary>
        /// Compartments and abilities are copied index for index from the descriptor; after
        /// Normalise the whole ship is resolved against the given player.
        /// </summary>
        public static Ship CreateShipInstance(GamePlayer player, int fleetIndex, ShipDesc shipDescriptor)
        {
            Ship ship = new Ship();
            ship.descriptor = shipDescriptor;
            ship.fleetIndex = fleetIndex;

            ship.compartmentList = new ShipCompartment[shipDescriptor.compartments.Length];
            for (int i = 0; i < shipDescriptor.compartments.Length; ++i)
            {
                ShipCompartment cmpt = ShipCompartmentDesc.CreateShipCompartmentInstance(shipDescriptor.compartments[i]);
                ship.compartmentList[i] = cmpt;
            }

            ship.abilities = new Ability[shipDescriptor.abilities.Length];
            for (int i = 0; i < shipDescriptor.abilities.Length; i++)
            {
                ship.abilities[i] = AbilityDesc.CreateAbilityInstance(shipDescriptor.abilities[i], false);
            }

            ship.Normalise();

            ship.Resolve(player);
            return ship;
        }
        
        /// <summary>
        /// In this overload without a player, each compartment is resolved against the ship as it
        /// is created, and no player-level Resolve runs.
        /// </summary>
        public static Ship CreateShipInstance(int fleetIndex, ShipDesc shipDescriptor)
        {
            Ship ship = new Ship();
            ship.descriptor = shipDescriptor;
            ship.fleetIndex = fleetIndex;

            ship.compartmentList = new ShipCompartment[shipDescriptor.compartments.Length];
            for (int i = 0; i < shipDescriptor.compartments.Length; ++i)
            {
                ShipCompartment cmpt = ShipCompartmentDesc.CreateShipCompartmentInstance(shipDescriptor.compartments[i]);
                ship.compartmentList[i] = cmpt;
                cmpt.Resolve(ship);
            }

            ship.abilities = new Ability[shipDescriptor.abilities.Length];
            for (int i = 0; i < shipDescriptor.abilities.Length; i++)
            {
                ship.abilities[i] = AbilityDesc.CreateAbilityInstance(shipDescriptor.abilities[i], false);
            }
            
            ship.Normalise();
            return ship;
        }
    }
}
