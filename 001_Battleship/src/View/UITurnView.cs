/*
 * Drives the battle HUD headers: the turn label, the fleet label, and the position, width, colours
 * and outlines of the offense and defense grid headers. UpdateHeaderPosition stores the
 * placeholder transforms whose x and width the headers follow. Refresh lays the headers out once
 * placeholders exist, and always rewrites the labels and sets which headers are shown. IsReady is
 * true once Refresh has run for the game's current turn number. Init must come before Refresh,
 * since it supplies the game and the header transforms that the outlines use.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;
using FENLEREN;
using Battleship.Data;
using Battleship.Style;

using Text = TMPro.TextMeshProUGUI;

namespace Battleship.View
{
    public class UITurnView : MonoBehaviour, IView
    {
        [SerializeField]
        Text m_TurnLabel = null;
        [SerializeField]
        Text m_FleetLabel = null;

        [SerializeField]
        UnityEngine.UI.Extensions.Gradient m_OffenseGridHeader = null;
        [SerializeField]
        Image m_DefenseGridHeader = null;

        [SerializeField]
        UILineRenderer m_DefenseGridOutline = null;
        [SerializeField]
        UILineRenderer m_OffenseGridOutline = null;

        public Color[] m_PlayerHeaderGradientColors = new Color[2];
        public Color[] m_OpponentHeaderGradientColors = new Color[2];

        Game m_Game = null;
        /// <summary>
        /// Turn number recorded by the last Refresh; it starts at -1.
        /// </summary>
        private int m_Turn = -1;

        /// <summary>
        /// Starts true and is set again by UpdateHeaderPosition; Refresh does not clear it, so the
        /// layout runs on every Refresh once both placeholders are set.
        /// </summary>
        private bool isDirty = true;

        Transform m_OffenseGridPlaceholder;
        Transform m_DefenseGridPlaceholder;

        RectTransform[] m_HeaderRectTransforms;

        public void Init(Game game, Transform oGPlaceholder, Transform dGPlaceholder)
        {
            this.m_Game = game;
            // Defense header first and offense second; _UpdateOutlines walks this array and tells
            // the two apart by GameObject.
            m_HeaderRectTransforms = new RectTransform[2] 
            {
                m_DefenseGridHeader.transform as RectTransform,
                m_OffenseGridHeader.transform as RectTransform
            };
            UpdateHeaderPosition(oGPlaceholder, dGPlaceholder);
        }
        public void Destroy()
        {
        }
        public bool IsReady()
        {
            return m_Game.currentTurn == m_Turn;
        }

        public void UpdateHeaderPosition(Transform oG, Transform dG, bool instant = false)
        {
            this.m_OffenseGridPlaceholder = oG;
            this.m_DefenseGridPlaceholder = dG;

            isDirty = true;

            if (instant)
            {
                Refresh(instant);
            }
        }

        public void Refresh(bool instant)
        {
            m_Turn = m_Game.currentTurn;

            bool isTurn = m_Game.currentPlayerTurn == m_Game.GetLocalPlayer().playerId;
            bool showOwnGrid = m_Game.GetCurrentPlayer().Logic.ShowOwnGrid();
            if (isDirty && m_OffenseGridPlaceholder != null && m_DefenseGridPlaceholder != null)
            {
                // On the local player's turn with ShowOwnGrid false, the offense header follows
                // the offense placeholder and the defense header the defense one; in every other
                // case the two headers swap placeholders.
                RectTransform m_FriendlyZoneHeader = (isTurn && !showOwnGrid)
                    ? m_OffenseGridHeader.transform as RectTransform : m_DefenseGridHeader.transform as RectTransform;
                RectTransform m_EnemyZoneHeader = (isTurn && !showOwnGrid)
                    ? m_DefenseGridHeader.transform as RectTransform : m_OffenseGridHeader.transform as RectTransform;

                RectTransform t1 = m_OffenseGridPlaceholder.transform as RectTransform;
                RectTransform t2 = m_DefenseGridPlaceholder.transform as RectTransform;

                // Only x and width are taken from the placeholders; each header keeps its own y
                // and height.
                m_FriendlyZoneHeader.anchoredPosition = new Vector2(t1.anchoredPosition.x, m_FriendlyZoneHeader.anchoredPosition.y);
                m_EnemyZoneHeader.anchoredPosition = new Vector2(t2.anchoredPosition.x, m_EnemyZoneHeader.anchoredPosition.y);

                m_FriendlyZoneHeader.sizeDelta = new Vector2(t1.sizeDelta.x, m_FriendlyZoneHeader.sizeDelta.y);
                m_EnemyZoneHeader.sizeDelta = new Vector2(t2.sizeDelta.x, m_EnemyZoneHeader.sizeDelta.y);

                // The defense header gets a solid colour: the first player colour on the local
                // player's turn, otherwise the second opponent colour.
                m_DefenseGridHeader.color = isTurn ? m_PlayerHeaderGradientColors[0] : m_OpponentHeaderGradientColors[1];

                var baseColor = isTurn ? m_PlayerHeaderGradientColors[0] : m_OpponentHeaderGradientColors[0];
                var nextColor = isTurn ? m_PlayerHeaderGradientColors[1] : m_OpponentHeaderGradientColors[1];

                // ShowOwnGrid reverses the direction of the offense header's gradient.
                m_OffenseGridHeader.Vertex1 = showOwnGrid ? nextColor : baseColor;
                m_OffenseGridHeader.Vertex2 = showOwnGrid ? baseColor : nextColor;

                _UpdateOutlines();
            }
            string playerName = m_Game.GetCurrentPlayer().playerdisplayName;
            bool turnOfLocalPlayer = m_Game.currentPlayerTurn == m_Game.GetHumanPlayerId();

            if (m_Game.ClientType == EClientType.LocalMultiplayerHost)
            {
                // The host shows the current player's display name, formatted into the translated
                // turn text.
                m_TurnLabel.text = string.Format(Utils.GetTranslation("Battle/Text/Turn"), playerName);
            }
            else
            {
                m_TurnLabel.text = turnOfLocalPlayer ? Utils.GetTranslation("Battle/Text/YourTurn") : Utils.GetTranslation("Battle/Text/EnemyTurn");
            }
            // The fleet label reads as the player's own fleet only on the human player's turn when
            // ShowOwnGrid is false.
            m_FleetLabel.text = turnOfLocalPlayer && !showOwnGrid ? Utils.GetTranslation("Battle/Text/YourFleet") : Utils.GetTranslation("Battle/Text/EnemyFleet");

            // Standalone clients keep whatever header visibility they already had.
            if(m_Game.ClientType != EClientType.Standalone)
            {
                // The defense header shows only off the host, on the human player's turn, and
                // while that player is not in the Mine state; the offense header always shows on
                // the host and otherwise only on the human player's turn.
                m_DefenseGridHeader.gameObject.SetActive(m_Game.ClientType != EClientType.LocalMultiplayerHost && m_Game.currentPlayerTurn == m_Game.GetHumanPlayerId() && m_Game.GetHumanPlayer().state != GamePlayer.EState.Mine);
                m_OffenseGridHeader.gameObject.SetActive(m_Game.ClientType == EClientType.LocalMultiplayerHost || m_Game.currentPlayerTurn == m_Game.GetHumanPlayerId());
            }
        }
        private void _UpdateOutlines()
        {
            // Update header outlines.
            Vector3[] worldCorners = new Vector3[4];
            Vector2[] outlinePositions;
            for (int i = 0; i < m_HeaderRectTransforms.Length; i++)
            {
                // GetLocalCorners writes the rect's four corners in its own local space into the
                // shared array, which is reused for both headers.
                m_HeaderRectTransforms[i].GetLocalCorners(worldCorners);
                if (worldCorners != null)
                {
                    outlinePositions = new Vector2[worldCorners.Length + 1];
                    for (int j = 0; j < worldCorners.Length; j++)
                    {
                        outlinePositions[j] = (Vector2)worldCorners[j];
                    }
                    // Repeating the first corner closes the outline into a loop of five points.
                    outlinePositions[worldCorners.Length] = (Vector2)worldCorners[0];

                    // The pivot and size are copied so that the local corner points line up with
                    // the header; with RelativeSize false the points are read as absolute units.
                    if (m_HeaderRectTransforms[i].gameObject == m_DefenseGridHeader.gameObject)
                    {
                        m_DefenseGridOutline.rectTransform.pivot = m_HeaderRectTransforms[i].pivot;
                        m_DefenseGridOutline.rectTransform.sizeDelta = m_HeaderRectTransforms[i].sizeDelta;
                        m_DefenseGridOutline.RelativeSize = false;
                        m_DefenseGridOutline.Points = outlinePositions;
                    }
                    else
                    {
                        m_OffenseGridOutline.rectTransform.pivot = m_HeaderRectTransforms[i].pivot;
                        m_OffenseGridOutline.rectTransform.sizeDelta = m_HeaderRectTransforms[i].sizeDelta;
                        m_OffenseGridOutline.RelativeSize = false;
                        m_OffenseGridOutline.Points = outlinePositions;
                    }
                }
            }
        }
    }
}
