/*
 * Builds the deploy panel's row of ship slots for one player. Init stores the player and mode,
 * then CreateSlots loads the player's fleet descriptor, copies and sorts its ships, sets up the
 * optional ability cost panel and instantiates one slot prefab per sorted ship. Classic mode uses
 * the fleet's ships and hides costs. Otherwise all ships are listed, and each slot gets its
 * ability cost entries from the panel. After creation, callers push state to the slots through
 * UpdateSlotsState and UpdateLabels, and hit-test pointer positions against them with
 * GetSlotAtPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.UI;
using Battleship.Data.Descriptor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Battleship.View.Deploy
{
    public class UIPlayerDeployView : MonoBehaviour, IView
    {
        /// <summary>
        /// Raised by HandleSlotClicked with the clicked slot, after a null check so firing with no
        /// subscribers is harmless.
        /// </summary>
        public event Action<UIPlayerShipSlot> OnSlotClickedEvent;
        /// <summary>
        /// Instantiated once per ship; it must carry a UIPlayerShipSlot component, since CreateSlot
        /// reads it with GetComponent.
        /// </summary>
        public Transform m_ShipSlotPrefab;

        /// <summary>
        /// Filled in sorted fleet order, so index i here matches m_Ships[i].
        /// </summary>
        private List<UIPlayerShipSlot> m_Slots = new List<UIPlayerShipSlot>();

        /// <summary>
        /// Sorted copy of the fleet's ship descriptors; it starts empty and SortFleet resizes it to
        /// the fleet's length.
        /// </summary>
        private Data.Descriptor.ShipDesc[] m_Ships = new ShipDesc[0];
        private Data.GamePlayer m_Player;
        private Battleship.UI.AbilitiesCostPanel m_AbilitiesCostPanel;
        private bool m_ShowCosts;
        private bool m_ClassicMode;
        /// <summary>
        /// While this stays zero, CreateSlots measures compartment extents itself; any other value
        /// leaves the bounds passed to slots at (0,0).
        /// </summary>
        private Vector2 largestShipBounds = Vector2.zero;

        /// <summary>
        /// Exposes the live list rather than a copy, so callers see slots that are added or cleared
        /// later.
        /// </summary>
        public List<UIPlayerShipSlot> slots
        {
            get { return m_Slots; }
        }

        public UIPlayerShipSlot this[int i]
        {
            get { return m_Slots[i]; }
        }

        /// <summary>
        /// Classic mode picks the fleet's ships list instead of allShips and also turns cost
        /// display off; dynamicCosts is only passed on to the cost panel and the slots. Calling
        /// Init again rebuilds every slot.
        /// </summary>
        public void Init(Data.GamePlayer player, AbilitiesCostPanel abilityCostPanel, bool classicMode, bool dynamicCosts)
        {
            this.m_Player = player;
            this.m_ClassicMode = classicMode;
            this.m_ShowCosts = !classicMode;
            this.m_AbilitiesCostPanel = abilityCostPanel;

            CreateSlots(dynamicCosts);
        }

        /// <summary>
        /// Instantiates the prefab under this view's transform and gives the slot its sorted index,
        /// ship, cost entries (null when costs are hidden) and the bounds shared by all slots.
        /// </summary>
        private UIPlayerShipSlot CreateSlot(int i, ShipDesc ship, List<AbilityCost> costEntries, Battleship.Data.Coord largestShipBounds, bool dynamicCosts)
        {
            Transform slotTransform = Instantiate(m_ShipSlotPrefab, transform);
            GameObject slot = slotTransform.gameObject;

            UIPlayerShipSlot slotView = slot.GetComponent<UIPlayerShipSlot>();
            slotView.Init(this, ship, costEntries, largestShipBounds, i, dynamicCosts);

            return slotView;
        }

        private void HandleSlotClicked(UIPlayerShipSlot slot)
        {
            if (OnSlotClickedEvent != null)
            {
                OnSlotClickedEvent(slot);
            }
        }

        /// <summary>
        /// Last state pushed to the slots; it starts false, so a first UpdateSlotsState(false) does
        /// nothing.
        /// </summary>
        private bool readyToStart = false;

        /// <summary>
        /// Forwards the state to every non-null slot, but only when it differs from the last state
        /// sent, so repeated calls with the same value cost nothing.
        /// </summary>
        public void UpdateSlotsState(bool valid)
        {
            if (this.readyToStart == valid) return;
            for (int i = 0; i < m_Slots.Count; i++)
            {
                if (m_Slots[i] != null)
                {
                    m_Slots[i].UpdateState(valid);
                }
            }
            this.readyToStart = valid;
        }

        public void UpdateLabels()
        {
            for (int i = 0; i < m_Slots.Count; i++)
            {
                if (m_Slots[i] != null)
                {
                    m_Slots[i].UpdateLabel();
                }
            }
        }

        /// <summary>
        /// Orders ships by where the id of their first ability falls in AbilityOrder, then by slot.
        /// Ships with no abilities, or with an id not in the list, share the index just past the
        /// end. Example: an SR ship in slot 2 gets 1 and an ability-less ship in slot 0 gets 3, so
        /// 1 - 3 = -2 puts the SR ship first.
        /// </summary>
        private class ShipComparer : IComparer<Battleship.Data.Descriptor.ShipDesc>
        {
            private static string[] AbilityOrder = { "MN", "SR", "BB" };

            private int index(Battleship.Data.Descriptor.ShipDesc x)
            {
                var abilities = x.abilities;
                if (abilities.Length == 0) return AbilityOrder.Length;

                for (int i = 0; i < AbilityOrder.Length; i++)
                {
                    if (AbilityOrder[i] == abilities[0].id) return i;
                }
                return AbilityOrder.Length;
            }

            public int Compare(ShipDesc x, ShipDesc y)
            {
                int idx1 = index(x);
                int idx2 = index(y);
                if(idx1 != idx2) return idx1 - idx2;

                return x.slot - y.slot;
            }
        }

        /// <summary>
        /// Copies the descriptors into m_Ships before sorting, so the fleet descriptor's own array
        /// keeps its order.
        /// </summary>
        private void SortFleet(FleetDesc fleet)
        {
            var ships = fleet.ships;
            if (!this.m_ClassicMode) ships = fleet.allShips;

            Array.Resize(ref this.m_Ships, ships.Length);
            Array.Copy(ships, this.m_Ships, ships.Length);
            Array.Sort(this.m_Ships, new ShipComparer());
        }

        /// <summary>
        /// Order matters here: old slots are cleared first, the fleet is sorted before the cost
        /// panel sees m_Ships, and bounds are measured before any slot is built.
        /// </summary>
        private void CreateSlots(bool dynamicCosts)
        {
            ClearSlots();

            FleetDesc fleetDesc = Battleship.Data.DataStore.LoadFleetDesc(m_Player.fleetDescId);
            SortFleet(fleetDesc);

            // When costs are hidden, the panel is still initialised with the ships through its
            // two-argument overload.
            if (m_AbilitiesCostPanel != null)
            {
                if (this.m_ShowCosts)
                {
                    m_AbilitiesCostPanel.Init(m_Ships, m_Player, dynamicCosts);
                }
                else
                {
                    m_AbilitiesCostPanel.Init(m_Ships, true);
                }
            }

            Data.Coord maxBounds = new Data.Coord(0, 0);

            // Min starts at (20,20) and max at (0,0). After each ship, the span (max minus min of
            // the ids seen so far) is taken, and maxBounds keeps its largest x and y. Example: a
            // first ship with ids from (0,0) to (3,0) gives bounds (3,0).
            if (largestShipBounds == Vector2.zero)
            {
                Data.Coord minCoord = new Data.Coord(20, 20);
                Data.Coord maxCoord = new Data.Coord(0, 0);

                for (int i = 0; i < m_Ships.Length; i++)
                {
                    var ship = m_Ships[i];

                    for (int j = 0; j < ship.compartments.Length; j++)
                    {
                        var compartment = ship.compartments[j];

                        if (compartment.id.x < minCoord.x) minCoord.x = compartment.id.x;
                        if (compartment.id.y < minCoord.y) minCoord.y = compartment.id.y;
                        if (compartment.id.x > maxCoord.x) maxCoord.x = compartment.id.x;
                        if (compartment.id.y > maxCoord.y) maxCoord.y = compartment.id.y;
                    }

                    Data.Coord shipBounds = new Data.Coord(maxCoord.x - minCoord.x, maxCoord.y - minCoord.y);
                    if (shipBounds.x > maxBounds.x) maxBounds.x = shipBounds.x;
                    if (shipBounds.y > maxBounds.y) maxBounds.y = shipBounds.y;
                }
            }

            // Cost entries are looked up only when a panel exists and costs are shown; otherwise
            // each slot gets null.
            for (int i = 0; i < m_Ships.Length; i++)
            {
                List<AbilityCost> costEntries = null;
                if (m_AbilitiesCostPanel != null && this.m_ShowCosts) costEntries = m_AbilitiesCostPanel.GetAbilityCostsByIds(m_Ships[i].abilities);

                m_Slots.Add(CreateSlot(i, m_Ships[i], costEntries, maxBounds, dynamicCosts));
            }
        }

        /// <summary>
        /// Unity's Destroy removes the slot objects at the end of the frame, but the list is
        /// emptied at once.
        /// </summary>
        public void ClearSlots()
        {
            for (int i = 0; i < m_Slots.Count; i++)
            {
                Destroy(m_Slots[i].gameObject);
            }
            m_Slots.Clear();
        }

        /// <summary>
        /// Factory for views built in code. It makes a new GameObject under parent at local
        /// (-8,8,0) with identity rotation and unit scale. Only the prefab is set here, so Init
        /// must still be called.
        /// </summary>
        public static UIPlayerDeployView Create(Transform parent, Transform shipSlotPrefab)
        {
            GameObject obj = new GameObject("PlayerDeployView");

            obj.transform.parent = parent;
            obj.transform.localPosition = new Vector3(-8, 8, 0);
            obj.transform.localRotation = new Quaternion();
            obj.transform.localScale = new Vector3(1, 1, 1);

            var playerDeployView = obj.AddComponent<UIPlayerDeployView>();
            playerDeployView.m_ShipSlotPrefab = shipSlotPrefab;

            return playerDeployView;
        }

        /// <summary>
        /// Returns null early when the point lies outside this view's own rect; otherwise returns
        /// the first slot whose rect holds it, or null if none does. Both transforms must be
        /// RectTransforms, and the point is taken with z = 0.
        /// </summary>
        public UIPlayerShipSlot GetSlotAtPosition(Vector2 worldPosition)
        {
            RectTransform rectTransform = transform as RectTransform;
            Vector3 localPoint = rectTransform.InverseTransformPoint(worldPosition);
            if (!rectTransform.rect.Contains(localPoint)) return null;

            for (int i = 0; i < m_Slots.Count; i++)
            {
                RectTransform slotTransform = m_Slots[i].transform as RectTransform;
                localPoint = slotTransform.InverseTransformPoint(worldPosition);
                if (slotTransform.rect.Contains(localPoint))
                {
                    return m_Slots[i];
                }
            }

            return null;
        }

        /// <summary>
        /// These IView members have nothing to do for this view, and IsReady is always true.
        /// </summary>
        public void Refresh(bool instant)
        {
        }

        public bool IsReady()
        {
            return true;
        }

        public void Destroy()
        {
        }
    }
}
