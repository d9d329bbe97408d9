/*
 * Holds one ship compartment: its coordinate relative to the ship, a descriptor, and its state.
 * The state is kept twice, as a string that gets serialized and as an enum used at runtime, and
 * the state setter keeps the two in step. After deserialization only the string is filled in, so
 * Resolve must parse it back and bind the owning ship before state or grid coordinates are used.
 */
using UnityEngine;

using Battleship.Data.Descriptor;

namespace Battleship.Data
{
    [System.Serializable]
    public class ShipCompartment
    {
		public enum State
		{
			INTACT,
			HIT,
			RADAR,
		}

		[SerializeField]
		private Coord m_Id;
		[SerializeField]
		private ShipCompartmentDesc m_Descriptor;
		/// <summary>
		/// Defaults to the INTACT name, so new compartments parse as INTACT in Resolve.
		/// </summary>
		[SerializeField]
		private string m_State = State.INTACT.ToString();

		[System.NonSerialized]
		private Ship m_Ship;
		[System.NonSerialized]
		private State m_EState;

		public ShipCompartment()
		{
		}

		/// <summary>
		/// The copy is left unbound to any ship, so GetGridCoord throws until Resolve is called on
		/// it.
		/// </summary>
		public ShipCompartment(ShipCompartment copy)
		{
			id = copy.id;
			descriptor = copy.descriptor;
			state = copy.state;
		}

		// There has to be a better way to handle references or proper serailization for json.
		[Newtonsoft.Json.JsonIgnore]
		public Ship ship
		{
			get{ return m_Ship; }
		}

		public Coord id
		{
			get{ return m_Id; }
			set{ m_Id = value; }
		}

		public ShipCompartmentDesc descriptor
		{
			get{ return m_Descriptor; }
			set{ m_Descriptor = value; }
		}

		public State state
		{
			get{ return m_EState; }
			set
			{
				m_State = value.ToString();
				m_EState = value;
			}
		}

		public bool IsHit()
		{
			return state == State.HIT;
		}

		/// <summary>
		/// The grid position is the ship's location plus this relative id rotated by the ship's
		/// rotation.
		/// </summary>
		public Coord GetGridCoord()
		{
            if (m_Ship == null)
            {
                throw new System.Exception("ShipCompartment not assigned to a Ship");
            }
			return m_Ship.location + m_Ship.rotation * m_Id;
		}

		/// <summary>
		/// Uses the supplied placement instead of the ship's own, but still requires a bound ship.
		/// </summary>
		public Coord GetGridCoord(Coord location, Coord.Rotation rotation)
		{
			if (m_Ship == null)
			{
				throw new System.Exception("ShipCompartment not assigned to a Ship");
			}
			return location + rotation * m_Id;
		}

		/// <summary>
		/// Parses the serialized string first, so state reads correctly after loading from JSON.
		/// </summary>
		public void Resolve( Ship ship )
		{
			m_EState = Utils.ParseEnum<State> ( m_State );
			m_Ship = ship;
		}
	}
}
