/*
 * Renders one grid cell as a coloured mesh, using the colour the GridStyle picks for this cell and
 * side. Refresh decides whether a colour change is painted at once or only after a projectile
 * animation, and IsReady reports whether what is drawn still matches the cell data. Refresh, the
 * animation callback and a delayed callback share the m_Ready and m_Animating flags. Probe cells
 * also show a count of nearby intact compartments, and cells holding a ship compartment pass their
 * colour on to the owning grid's ship views.
 */
using UnityEngine;

namespace Battleship.View
{
    using Data;
    using Data.Logic;
    using Data.Action;
    using Style;
    using UI;
    using Animation;
    public class CellView : MonoBehaviour, Grid.ICellView, IView
    {
        public Cell data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }
        [SerializeField]
        private TextMesh m_Text;
        [SerializeField]
        private Highlight m_Highlight;

        /// <summary>
        /// False while the painted colour is stale or a reveal is still running; it is set back to
        /// true only after the colour has been applied, or after the delay that follows an
        /// animation.
        /// </summary>
        private bool m_Ready = true;
        /// <summary>
        /// Stays true from the projectile spawn until the post-animation delay ends, so repeated
        /// Refresh calls do not start a second projectile.
        /// </summary>
        private bool m_Animating = false;
        private Color m_CurrentColor = Color.white;

        public Data.Cell m_Data;

        public GridStyle gridStyle;

        public bool defence;

        private GameObject m_Projectile = null;

        public void Refresh(bool instant)
        {
            // On a colour mismatch the cell either paints immediately or is marked not ready,
            // which lets the attacked-state branch below play the projectile before the colour is
            // revealed.
            if(m_CurrentColor != gridStyle.GetCellColour(defence, this))
            {
                // If we want instant colour then directly do that.
                // Instant flag is given for initial setup i.e when a grid is created and uninitialized.
                if (instant)
                    _UpdateCellColour();
                else
                    m_Ready = false;
            }

            // These five states are the attacked results; only they get the projectile animation,
            // and only when the cell was marked not ready and is not already animating.
            if (data.state == Cell.State.HIT || data.state == Cell.State.MISS || data.state == Cell.State.EXPLODED_MINE
                || data.state == Cell.State.BROKEN_SHIELD || data.state == Cell.State.HIT_DECOY)
            {
                if (!m_Ready && !m_Animating)
                {
                    if (data.state != Cell.State.UNATTACKED && data.state != Cell.State.MINE && data.state != Cell.State.SHIELD)
                    {
                        m_Animating = true;
                        // Animate projectile
                        m_Projectile = Instantiate<GameObject>(ResourceManager.LoadAnimation("Projectile", "ingame"));
                        m_Projectile.transform.parent = Camera.main.transform;
                        m_Projectile.transform.localPosition = new Vector3(
                            0,
                            -7,
                            8);
                        m_Projectile.transform.parent = null;

                        // The cell's world position is passed as the target; the colour is
                        // revealed only in the finish callback.
                        m_Projectile.GetComponent<IAnimation>().Play(_OnAnimationFinished, transform.position);
                    }
                    else
                    {
                        _UpdateCellColour();
                        m_Ready = true;
                    }
                }
            }
            else
            {
                // Every other state repaints straight away and is ready at once, with no
                // animation.
                _UpdateCellColour();
                m_Ready = true;
            }
        }
        public void Destroy()
        {
            Destroy(this.gameObject);
        }
        /// <summary>
        /// Exact component-wise comparison of red, green, blue and alpha.
        /// </summary>
        private bool ColorsEqual(Color a, Color b)
        {
            if (a.r != b.r || a.g != b.g || a.b != b.b || a.a != b.a)
                return false;

            return true;
        }
        public bool IsReady()
        {
            // A probe cell is ready only while its text equals the current count of intact
            // compartments within sonar range, so the count shown can fall behind the grid and be
            // redrawn.
            if (data.state == Cell.State.PROBE)
            {
                int numIntactNear = GridLogic.GetNumIntactCompartmentsNearLocation(
                    data.grid,
                    data.id,
                    ActionSonar.Range,
                    true);

                if (m_Text.text != numIntactNear.ToString())
                    m_Ready = false;
            }
            else if (!ColorsEqual(m_CurrentColor, gridStyle.GetCellColour(defence, this)))
                m_Ready = false;

            // A cell holding a ship compartment also waits until the matching ship view has taken
            // the cell's data.
            if (data.ship != null)
            {
                var comp = data.GetShipCompartment();

                TestGridView gridView = null;
                if (data.grid.player.View != null && data.grid.player.View.GridView != null)
                    gridView = (TestGridView)data.grid.player.View.GridView;

                // Ship views exist only on the local player's grid; elsewhere playerShipView is an
                // empty array and this check is skipped.
                if (gridView != null && comp.ship.fleetIndex < gridView.playerShipView.Length)
                {
                    var shipView = gridView.playerShipView[comp.ship.fleetIndex];

                    // If playerShipView is not updated then the cells are also not ready.
                    if (!shipView[comp.id].IsUpdated(data))
                        m_Ready = false;
                }
            }

            return m_Ready;
        }
        /// <summary>
        /// Stores the new colour first, because Refresh and IsReady compare against m_CurrentColor;
        /// it then paints the mesh, rewrites the probe count and updates the ship compartment view.
        /// </summary>
        private void _UpdateCellColour()
        {
            m_CurrentColor = gridStyle.GetCellColour(defence, this);

            GetComponent<MeshRenderer>().material.color = m_CurrentColor;

            if (data.state == Cell.State.PROBE)
            {
                int numIntactNear = GridLogic.GetNumIntactCompartmentsNearLocation(
                    data.grid,
                    data.id,
                    ActionSonar.Range,
                    true);

                m_Text.text = numIntactNear.ToString();
            }

            if (data.ship != null)
            {
                var comp = data.GetShipCompartment();

                TestGridView gridView = null;
                if (data.grid.player.View != null && data.grid.player.View.GridView != null)
                    gridView = (TestGridView)data.grid.player.View.GridView;

                if (gridView != null && comp.ship.fleetIndex < gridView.playerShipView.Length)
                {
                    var shipView = gridView.playerShipView[comp.ship.fleetIndex];
                    shipView[comp.id].UpdateColour(data);
                }
            }
        }
        private void _OnAnimationFinished()
        {
            // Unity's overloaded equality makes this false once the cell's GameObject has been
            // destroyed, so a projectile landing after the cell is gone changes nothing.
            if (this != null)
            {
                _UpdateCellColour();
                // The cell stays not ready for 0.7 seconds after the reveal, so views waiting on
                // IsReady keep this grid on screen while the new colour is visible.
                FENLEREN.Singleton<FENLEREN.Utils.CoroutineExecutor>.Instance.DelayedExecute(_OnDelayPassed, 0.7f);
            }
        }
        private void _OnDelayPassed()
        {
            m_Ready = true;
            m_Animating = false;
        }
        public void Highlight(bool highlight, Color color, float speed)
        {
            m_Highlight.Show(highlight, color, speed);
        }
        public void Highlight(bool highlight)
        {
            m_Highlight.Show(highlight);
        }
        /// <summary>
        /// Always reports false, whatever the position.
        /// </summary>
        public bool Contains(Vector2 worldPosition)
        {
            return false;
        }
    }
}
