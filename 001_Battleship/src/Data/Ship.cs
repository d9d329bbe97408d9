/*
 * Represents a placed ship: a descriptor, compartments whose ids are coordinates relative to the
 * ship, abilities, a fleet index, and a grid location and rotation. Resolve binds the owning
 * player and gives each compartment a back-reference. Compartments need that reference before
 * their absolute grid coordinates can be asked for, which ContainsCell and ToString do. Normalise
 * changes only the relative ids, moving the bounding box's middle to the origin so that rotation
 * turns the ship about its centre.
 */
using UnityEngine;

using System.Collections.Generic;
using Battleship.Data.Descriptor;

namespace Battleship.Data
{
    [System.Serializable]
    public class Ship
    {
		/// <summary>
		/// fleetIndex holds this value until the ship is given a slot.
		/// </summary>
		public const int INDEX_NOT_ASSIGNED = -1;

		[SerializeField]
		private ShipDesc m_Descriptor;

		[SerializeField]
		private ShipCompartment[] m_CompartmentList;
		[SerializeField]
		private Ability[] m_Abilities = new Ability[0];

		[SerializeField]
		private int m_FleetIndex = INDEX_NOT_ASSIGNED;

		[SerializeField]
		private Coord m_Location;
		[SerializeField]
		private Coord.Rotation m_Rotation;

		[System.NonSerialized]
		private GamePlayer m_Player;

		public string id
		{
			get{ return m_Descriptor.id; }
		}

		public ShipCompartment this[int i]
		{
			get{ return m_CompartmentList[i]; }
		}

		/// <summary>
		/// Linear search on relative ids. Returns the first matching compartment, or null if none
		/// matches.
		/// </summary>
		public ShipCompartment this[Coord relativeCoord]
		{
			get
			{
				for( int i = 0; i < m_CompartmentList.Length; i++ )
				{
					if( m_CompartmentList[i].id == relativeCoord )
					{
						return m_CompartmentList[i];
					}
				}

				return null;
			}
		}

		public int fleetIndex {
			get { return m_FleetIndex; }
			set { m_FleetIndex = value; }
		}

		public ShipDesc descriptor
		{
			get { return m_Descriptor; }
			set { m_Descriptor = value; }
		}

		public ShipCompartment[] compartmentList
		{
			get { return m_CompartmentList; }
			set { m_CompartmentList = value; }
		}

		/// <summary>
		/// Compares absolute grid coordinates, so every compartment must already be resolved, or
		/// GetGridCoord throws.
		/// </summary>
		internal bool ContainsCell(Coord absoluteCoord)
		{
			for (int i = 0; i < m_CompartmentList.Length; i++) {
				if (m_CompartmentList[i].GetGridCoord() == absoluteCoord) {
					return true;
				}
			}
			return false;
		}

		public Ability[] abilities
		{
			get { return m_Abilities; }
			set { m_Abilities = value; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public GamePlayer player
		{
			get{ return m_Player; }
		}

		public Coord.Rotation rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}

		public Coord location
		{
			get { return m_Location; }
			set { m_Location = value; }
		}

		/// <summary>
		/// Must be called after deserialization, because compartment back-references and parsed
		/// states are not serialized.
		/// </summary>
		public void Resolve( GamePlayer player )
		{
			m_Player = player;

			for( int i = 0; i < m_CompartmentList.Length; i++ )
			{
				m_CompartmentList[i].Resolve(this);
			}
		}

        /// <summary>
        /// Returns all abilities with the id, or an empty array when none match. FindAbility below
        /// returns only the first match, or null.
        /// </summary>
        public Ability[] FindAbilities( string abilityId )
		{
			List<Ability> found = new List<Ability>();
			for( int i = 0; i < m_Abilities.Length; i++ )
			{
				if( m_Abilities[i].id == abilityId )
				{
					found.Add(m_Abilities[i]);
				}
			}

			return found.ToArray();
		}

		public Ability FindAbility( string abilityId )
		{
			for( int i = 0; i < m_Abilities.Length; i++ )
			{
				if( m_Abilities[i].id == abilityId )
				{
					return m_Abilities[i];
				}
			}

			return null;
		}

		/// <summary>
		/// A ship with no compartments counts as intact. Only the HIT state counts as damage, so
		/// RADAR compartments still count as intact.
		/// </summary>
		public bool IsIntact()
		{
			int cCompartmentListLength = compartmentList.Length;
			for( int i = 0; i < cCompartmentListLength; i++ )
			{
				if( compartmentList[i].IsHit() == true )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True while any compartment is not HIT. A ship with no compartments is never active.
		/// </summary>
		public bool IsActive()
		{
			int cCompartmentListLength = compartmentList.Length;
			for( int i = 0; i < cCompartmentListLength; i++ )
			{
				if( compartmentList[i].IsHit() == false )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses relative compartment ids, not grid coordinates, so the result ignores location and
		/// rotation.
		/// </summary>
		public void CalculateMinMaxCoord( out Coord min, out Coord max )
		{
            min = new Coord(int.MaxValue, int.MaxValue);
            max = new Coord(int.MinValue, int.MinValue);
			for( int i = 0; i < m_CompartmentList.Length; i++ )
			{
				Coord c = m_CompartmentList[i].id;
				min.x = System.Math.Min( min.x, c.x );
				min.y = System.Math.Min( min.y, c.y );
				max.x = System.Math.Max( max.x, c.x );
				max.y = System.Math.Max( max.y, c.y );
			}
		}

        public void Normalise()
        {
            Coord min, max;
            CalculateMinMaxCoord(out min, out max);

            // The centre is the floored midpoint of the bounding box. For example, x from 0 to 3
            // gives 0 + floor(1.5) = 1, so the ids shift to -1..2. A ship whose x ids run from -1
            // to 1 already has centre 0 and is left alone.
            var centerPoint = new Coord(min.x + (int)System.Math.Floor((max.x - min.x) / 2.0), min.y + (int)System.Math.Floor((max.y - min.y) / 2.0));

            if(centerPoint.x != 0 || centerPoint.y != 0) //Ship is not centered, center it.
            {
                FENLEREN.Debugging.M.LogF("Ship", "Normalising '{0}': {1}", m_Descriptor.id, centerPoint);
                for(int i = 0; i < m_CompartmentList.Length; i++)
                {
                    m_CompartmentList[i].id = m_CompartmentList[i].id - centerPoint;
                }
            }
        }

		/// <summary>
		/// Needs at least one compartment, because the last one is read by index, and needs them
		/// resolved, because grid coordinates are printed.
		/// </summary>
		public override string ToString()
		{
			string coords = "";
			for (int i = 0; i < m_CompartmentList.Length - 1; i++){
				coords += string.Format("{0}, ", m_CompartmentList[i].GetGridCoord());
			}
			coords += m_CompartmentList[m_CompartmentList.Length -1].GetGridCoord().ToString();
			return string.Format("ship[name:{0} coords:{1} rot:{2}]", m_Descriptor.id,coords, m_Rotation.ToString());
		}
	}
}
