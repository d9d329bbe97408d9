/*
 * Keeps one board cell's image in step with its data. The cell's colour comes from the grid style
 * and depends on the cell state and on whether the cell is shown as the defending side. Refresh is
 * the entry point. Cells whose shot is resolved are repainted only when their style colour has
 * changed or an instant update is asked for, while every other state is repainted each time.
 * Repainting a probed cell also finds or creates a sonar attachment on the grid view and writes
 * into it how many intact ship compartments lie nearby. The cell also holds at most one peg, which
 * it can resize or remove.
 */
using FENLEREN.Utils;
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;
using Battleship.Style;

namespace Battleship.View
{
	public class UICellView : MonoBehaviour, Grid.ICellView, IView
    {
        /// <summary>
        /// Backs the data property; the repaint reads its state, id, grid and ship, so it must be
        /// assigned before Refresh or UpdateCellColour runs.
        /// </summary>
        public Data.Cell      m_Data;
        /// <summary>
        /// Used to look up and create sonar attachments when the cell is probed, so it must be set
        /// before a probed cell is repainted.
        /// </summary>
        public UIGridView      gridView;
        /// <summary>
        /// The only source of the cell colour, read both by Refresh's change test and by the
        /// repaint itself.
        /// </summary>
        public Battleship.Style.GridStyle      gridStyle;
        /// <summary>
        /// Passed to the style as the first colour argument, so a change shows only at the next
        /// repaint.
        /// </summary>
        public bool            defence;

        [SerializeField]
        private TextMeshProUGUI  m_Text;

        [SerializeField]
        private Image            m_CellImage;
        
        /// <summary>
        /// Cleared by Refresh when the style colour differs from the painted one and the update is
        /// not instant, and set again before Refresh returns.
        /// </summary>
        bool                           m_Ready              = true;
        /// <summary>
        /// The last colour written to the image; Refresh compares the style colour against it to
        /// detect a change.
        /// </summary>
        Color                          m_CurrentColor       = Color.white;
        /// <summary>
        /// While true, Refresh skips repainting resolved-shot cells; _OnDelayPassed clears it.
        /// </summary>
        bool                           m_Animating          = false;
        
        /// <summary>
        /// The single attachment (peg) tied to this cell, or null when there is none.
        /// </summary>
        private UIGridCellAttachment   m_Peg                = null;

        [SerializeField]
        private Sprite                 m_CellSelectedSprite = null;
        
        public Data.Cell            data       { get { return m_Data; } set { m_Data = value; }}
        public UIGridCellAttachment peg { get { return m_Peg; } }

        public RectTransform        rectTransform { get; set; }

        /// <summary>
        /// Stores only the flag and does not read the logic argument; nothing is repainted until
        /// the next Refresh or UpdateCellColour.
        /// </summary>
        public void SetDefence(bool v, Battleship.Data.GamePlayer.ELogicType logic)
        {
            defence = v;
        }

        /// <summary>
        /// Example: a HIT cell painted white whose style now returns red, with instant false, sets
        /// m_Ready to false and repaints; if the style still returns white, m_Ready stays true and
        /// nothing is repainted. A cell in another state, such as PROBE, goes to the else branch
        /// and is always repainted.
        /// </summary>
        public void Refresh(bool instant)
        {
            // This test must run before any repaint, because the repaint overwrites
            // m_CurrentColor.
            if (m_CurrentColor != (Color)gridStyle.GetCellColour(defence, this) && !instant)
                m_Ready = false;
            Data.Cell.State state = data.state;
            if (state == Battleship.Data.Cell.State.HIT ||
                state == Battleship.Data.Cell.State.MISS ||
                state == Data.Cell.State.EXPLODED_MINE ||
                state == Data.Cell.State.BROKEN_SHIELD ||
                state == Data.Cell.State.HIT_DECOY)
            {
                // A resolved cell is repainted when its colour changed or instant was requested,
                // and never while m_Animating is set.
                if ((!m_Ready || instant) && !m_Animating)
                {
                    switch (state)
                    {
                    case default(Data.Cell.State):
                    case Data.Cell.State.MINE:
                    case Data.Cell.State.SHIELD:
                        _UpdateCellColour();
                        m_Ready = true;
                        break;
                    default:
                        // The repaint runs synchronously, so m_Animating is raised and lowered
                        // again within this call.
                        m_Animating = true;
                        _UpdateCellColour();
                        m_Animating = false;
                        m_Ready = true;
                        break;
                    }
                }
            }
            else
            {
                _UpdateCellColour();
                m_Ready = true;
            }

            // Whatever branch ran, the cell is left ready.
            m_Ready = true;
        }

        public void SetPeg(UIGridCellAttachment att)
        {
            m_Peg = att;
        }

        public void UpdateCellColour()
        {
            _UpdateCellColour();
        }

        /// <summary>
        /// Only hit, miss and sonar pegs are resized; other attachment types and a missing peg are
        /// left untouched.
        /// </summary>
        public void UpdatePegSizes( bool showSmall )
        {
            if( m_Peg != null )
            {
                if( m_Peg.attachmentType == Battleship.View.Grid.GridAttachmentType.ATTACHED_CELL_HIT ||
                    m_Peg.attachmentType == Battleship.View.Grid.GridAttachmentType.ATTACHED_CELL_MISS ||
                    m_Peg.attachmentType == Battleship.View.Grid.GridAttachmentType.ATTACHED_SONAR )
                {
                    m_Peg.UpdatePegSize( showSmall );
                }
            }
        }
        
        /// <summary>
        /// Expects a peg to be set. The peg is deactivated before the reference is dropped, so that
        /// it can unregister itself.
        /// </summary>
        public void DestroyPeg()
        {
            m_Peg.Deactivate();
            m_Peg = null;
        }
        
        public void Destroy()
        {
            GameObject.Destroy(this.gameObject);
        }

        private bool ColorsEqual (Color a, Color b)
        {
            if (a.r != b.r || a.g != b.g || a.b != b.b || a.a != b.a)
                return false;
            return true;
        }

        /// <summary>
        /// Reports ready in every case and does not read m_Ready.
        /// </summary>
        public bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// Writes the style colour to the image and remembers it. For a PROBE cell it reuses the
        /// first sonar attachment already on this cell or has the grid view's factory create and
        /// place one. It then sets the label to the number of intact compartments within the sonar
        /// action's range of this cell.
        /// </summary>
        void _UpdateCellColour()
        {
            m_CurrentColor = (Color)gridStyle.GetCellColour(defence, this);
            m_CellImage.color     = m_CurrentColor;
            
            if( data.state == Data.Cell.State.PROBE )
            {
                Grid.IGridCellAttachment attachment = null;
                var attachments = this.gridView.GetCellAttachments(data.id, Grid.GridAttachmentType.ATTACHED_SONAR);
                if (attachments.Count == 0)
                {
                    attachment = this.gridView.attachmentFactory.CreateSonarAttachment(data.id);
                    attachment.SetLocation(data.id);
                }
                else
                    attachment = attachments[0];

                (attachment as UIGridSonarAttachment).SetText(Data.Logic.GridLogic.GetNumIntactCompartmentsNearLocation(data.grid, data.id, Battleship.Data.Action.ActionSonar.Range, true).ToString());
            }

            if(data.ship != null)
            {
                Data.ShipCompartment compart = data.GetShipCompartment();
                if( gridView != null )
                {
                    int index = compart.ship.fleetIndex;
                    int numShips = gridView.playerShipView.Length;
                }
            }
        }

        /// <summary>
        /// The comparison with null uses Unity's overloaded equality, so a component that has
        /// already been destroyed does nothing. Otherwise the cell repaints and calls
        /// _OnDelayPassed after a 0.7 delay.
        /// </summary>
        void _OnAnimationFinished()
        {
            if (this != null)
            {
                _UpdateCellColour();
                CoroutineExecutor.Instance.DelayedExecute(_OnDelayPassed, 0.7f, null);
            }
        }
        void _OnDelayPassed()
        {
            m_Ready = true;
            m_Animating = false;
        }
        
        public void Highlight(bool highlight)
        {
        }

        /// <summary>
        /// Moves the world point into the cell's local space and tests it against the cell's own
        /// rect; the transform must be a RectTransform.
        /// </summary>
        public bool Contains(Vector2 worldPosition)
        {
            Vector2 pos = transform.InverseTransformPoint(worldPosition);
            return (transform as RectTransform).rect.Contains(pos);
        }
	}
}
