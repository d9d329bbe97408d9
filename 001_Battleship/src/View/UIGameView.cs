/*
 * Places the offense and defense grid views on placeholder transforms and keeps the turn header,
 * action panel and feedback panel lined up with them. ShowGrid picks placeholder children from
 * which player is defending and from the client type, moves both grids there, then raises
 * SwitchGridEvent. Its reveal mode instead shows the opponent's fleet on one grid. The child views
 * are assigned through properties after construction. Refresh and IsReady do nothing or return
 * false until the four main views exist. m_ActiveGrid keeps the last placeholder index, so a
 * repeated ShowGrid call for the same defender is skipped.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.GameLogic.Player;
using Battleship.View.Deploy;

namespace Battleship.View
{
    public class UIGameView : IView
    {
        /// <summary>
        /// Both holders are expected to have at least three children: index 0 and 1 are the side
        /// placeholders ShowGrid chooses between, and index 2 is the center placeholder used by the
        /// local multiplayer and reveal cases.
        /// </summary>
        public Transform offenseGridTranform;
        public Transform defenseGridTranform;

        private UIGridView m_PlayerDeployGridView;
        private UIPlayerDeployView m_PlayerDeploySlotsView;
        private UIPlayerView m_PlayerView;
        private UIOpponentView m_OpponentView;
        private UIGridView m_OffenseGrid;
        private UIGridView m_DefenseGrid;
        private UITurnView m_TurnView;
        private Game m_Game;

        private Vector3 m_ShowingPosition;
        private Vector3 m_PlayerTurnHidePosition;
        private Vector3 m_OpponentTurnHidePosition;

        /// <summary>
        /// Selects the placeholder rules in ShowGrid: the local multiplayer host and client modes
        /// each move one or both grids onto the center placeholder.
        /// </summary>
        private EClientType m_ClientType;

        /// <summary>
        /// Receives the defending player id and the mineTrigger flag exactly as ShowGrid received
        /// them.
        /// </summary>
        public delegate void SwitchGridDelegate(string defId, bool mineTrigger);

        public UIGridView DeployGridView { get { return m_PlayerDeployGridView; } set { m_PlayerDeployGridView = value; } }
        public UIPlayerDeployView DeploySlotsView { get { return m_PlayerDeploySlotsView; } set { m_PlayerDeploySlotsView = value; } }
        public UIPlayerView PlayerView { get { return m_PlayerView; } set { m_PlayerView = value; } }
        public UIOpponentView OpponentView { get { return m_OpponentView; } set { m_OpponentView = value; } }
        /// <summary>
        /// Assigning a grid also links its gameView back to this view, so a non-null grid is
        /// expected here.
        /// </summary>
        public UIGridView OffenseGridView
        {
            get { return m_OffenseGrid; }
            set
            {
                m_OffenseGrid = value;
                m_OffenseGrid.gameView = this;
            }
        }
        public UIGridView DefenseGridView
        {
            get { return m_DefenseGrid; }
            set
            {
                m_DefenseGrid = value;
                m_DefenseGrid.gameView = this;
            }
        }

        public UITurnView TurnView { get { return m_TurnView; } set { m_TurnView = value; } }

        public event SwitchGridDelegate SwitchGridEvent = null;

        public Game game
        {
            get { return m_Game; }
        }

        /// <summary>
        /// Only stores the game and the client type; the child views are supplied later through the
        /// properties, so a new instance is neither ready nor refreshable.
        /// </summary>
        public UIGameView(Game game, EClientType clientType)
        {
            m_Game = game;
            m_ClientType = clientType;
        }

        /// <summary>
        /// True when the turn belongs to the local player, comparing the player references the game
        /// returns.
        /// </summary>
        private bool ShowLocalGrid()
        {
            return m_Game.GetCurrentPlayer() == m_Game.GetLocalPlayer();
        }

        /// <summary>
        /// Each child view is destroyed only if it was assigned, so a partly built view can be torn
        /// down.
        /// </summary>
        public void Destroy()
        {
            if (m_PlayerDeployGridView != null) m_PlayerDeployGridView.Destroy();
            if (m_PlayerDeploySlotsView != null) m_PlayerDeploySlotsView.Destroy();
            if (m_PlayerView != null) m_PlayerView.Destroy();
            if (m_OpponentView != null) m_OpponentView.Destroy();
            if (m_OffenseGrid != null) m_OffenseGrid.Destroy();
            if (m_DefenseGrid != null) m_DefenseGrid.Destroy();
            if (m_TurnView != null) m_TurnView.Destroy();
        }

        /// <summary>
        /// Instantly switches the grids to those of the identified player
        /// </summary>
        private int m_ActiveGrid = 0;
        /// <summary>
        /// Index 1 means the local player is defending and index 0 means it is attacking. For
        /// example, when the local player defends, newActiveGrid is 1 and both grids move to their
        /// child 1 holders unless a client-type rule overrides one of them.
        /// </summary>
        public void ShowGrid(string defensivePlayerId, bool reveal = false, bool mineTrigger = false)
        {
            GamePlayer localPlayer = m_Game.GetLocalPlayer();
            GamePlayer defensivePlayer = m_Game.GetPlayerById(defensivePlayerId);

            int newActiveGrid = 0;
            if (localPlayer == defensivePlayer)
                newActiveGrid = 1;
           
            FENLEREN.Debugging.M.Log("UI.UIGameView", "ShowGrid - reveal:" + reveal.ToString());

            // Without reveal, an unchanged index returns before anything moves and before
            // SwitchGridEvent is raised.
            if (!reveal)
            {
                if (m_ActiveGrid == newActiveGrid)
                    return;

                Transform offenseGridHolder = offenseGridTranform.GetChild(newActiveGrid);
                Transform defenseGridHolder = defenseGridTranform.GetChild(newActiveGrid);

                //LocalMultiplayerHost also shows center placeholders while their turn.
                if (m_ClientType == EClientType.LocalMultiplayerHost)
                {
                    // For the host, the defense grid goes to the center placeholder when the local
                    // player defends; otherwise the offense grid does.
                    if (localPlayer == defensivePlayer)
                    {
                        defenseGridHolder = defenseGridTranform.GetChild(2);//Let it be reset to the default placeholder
                    }
                    else
                        offenseGridHolder = offenseGridTranform.GetChild(2);//Let it be reset to the default placeholder
                }

                // This is the grid whose Canvas gets disabled below. It stays null outside the
                // local multiplayer client case, so no canvas is touched then.
                UIGridView gridHidden = null;
                
                // With a human defender, a human local player gets the defense grid centered and
                // the offense grid hidden. A non-human local player gets both grids centered and
                // the defense grid hidden.
                if (m_ClientType == EClientType.LocalMultiplayerClient)
                {
                    if (defensivePlayer.logicType == GamePlayer.ELogicType.Human)
                    {
                        if (localPlayer.logicType == GamePlayer.ELogicType.Human)
                        {
                            defenseGridHolder = defenseGridTranform.GetChild(2);
                            gridHidden = m_OffenseGrid;
                        }
                        else
                        {
                            defenseGridHolder = defenseGridTranform.GetChild(2);
                            offenseGridHolder = offenseGridTranform.GetChild(2);
                            gridHidden = m_DefenseGrid;
                        }
                    }
                }

                m_OffenseGrid.SetGridPlaceholder(offenseGridHolder);
                m_DefenseGrid.SetGridPlaceholder(defenseGridHolder);
                if (gridHidden != null)
                    gridHidden.GetComponent<Canvas>().enabled = false;

                // Stored only after the placeholders are applied, so the early return above
                // compares against what is actually shown.
                m_ActiveGrid = newActiveGrid;
                m_TurnView.UpdateHeaderPosition(offenseGridHolder, defenseGridHolder, true);

                // The action and feedback panels follow the holder of the grid the local player
                // acts on: the defense holder while defending, otherwise the offense holder. The
                // panels are moved only for a human local player.
                if (localPlayer.logicType == GamePlayer.ELogicType.Human)
                {
                    localPlayer.Logic.GetUIPlayerInterface().SetActionPanelPosition((localPlayer == defensivePlayer) ? defenseGridHolder.transform.position : offenseGridHolder.transform.position);
                    localPlayer.Logic.GetUIPlayerFeedback().SetFeedbackPanelPosition((localPlayer == defensivePlayer) ? defenseGridHolder.transform.position : offenseGridHolder.transform.position, 0f);
                }
            }
            else
            {
                // Reveal mode puts one grid on the center placeholder in defensive mode and adds a
                // ship view for each ship of the human player's opponent. If the game reports no
                // human, the local player is used instead. This branch skips the index check and
                // leaves m_ActiveGrid unchanged.
                UIGridView offGrid = m_OffenseGrid;
                Transform offHolder = offenseGridTranform.GetChild(2);

                if (localPlayer.logicType != GamePlayer.ELogicType.Human) //When LocalMultiplayerHost this is host's opponent.
                {
                    offGrid = m_DefenseGrid;
                    offHolder = defenseGridTranform.GetChild(2);
                }

                offGrid.ForceDefensive();

                GamePlayer humanPlayer = m_Game.GetHumanPlayer();
                if (humanPlayer == null) humanPlayer = m_Game.GetLocalPlayer();

                GamePlayer opponentPlayer = m_Game.GetOpponentForPlayer(humanPlayer.playerId);

                foreach (Ship ship in opponentPlayer.fleet)
                {
                    offGrid.CreateShipView(ship);
                }

                offGrid.SetGridPlaceholder(offHolder);
            }

            // Raised after either branch, so listeners see both normal switches and reveals.
            if (SwitchGridEvent != null)
                SwitchGridEvent(defensivePlayerId, mineTrigger);
        }

        /// <summary>
        /// Returns a placeholder index of 0 or 1, inverted on request. Trace with both grids ready,
        /// the local player current and first, and ShowOwnGrid true: it starts at 0, gets no flip
        /// for the first player, flips to 1 for ShowOwnGrid, gets no readiness override and returns
        /// 1 (0 with invert).
        /// </summary>
        private int _GetPlaceholdersToShow(bool invert = false)
        {
            GamePlayer localPlayer = m_Game.GetLocalPlayer();
            GamePlayer currentPlayer = m_Game.GetCurrentPlayer();

            int toShow = (currentPlayer == localPlayer || currentPlayer == null) ? 0 : 1;

            // A local player who is not first has the index swapped, so the same situation maps to
            // the other placeholder.
            if (!m_Game.IsFirstPlayer(localPlayer.playerId))
            {
                toShow = 1 - toShow;
            }

            //Show own grid when
            //  - If still in deploy mode (current player null), let it be calculated with the next rule
            //  - Human when player turns: Default should show own grid.
            //  - Human when opponents turn: Default should show own grid, inverse should show opponent grid
            //    so toShow is being swithed when necessary to honor the next rule that will get called
            //    next if current player logic is not ready yet
            if (currentPlayer == null || currentPlayer.Logic.ShowOwnGrid())
            {
                toShow = 1 - toShow;
            }

            //Show opponent grid when
            //  - If still in deploy mode (current player null) or current player logic is not ready yet (AI)
            //    calculate it with the next rule
            //  - this is opponents grid and current player is not ready yet (its still AI) show opponents grid
            GamePlayer opponentPlayer = m_Game.GetOpponentForPlayer(m_Game.currentPlayerTurn);
            // The readiness checks override everything computed above. An unready opponent grid
            // decides first; only otherwise does an unready current-player grid decide.
            if (opponentPlayer != null && !opponentPlayer.UIGridView.IsReady())
            {
                toShow = (localPlayer.playerId == opponentPlayer.playerId) ? 1 : 0;
            }
            else
            //  - this is my grid before ai first moves and player and still not moved(currentplayerturn == local), show own
            if (currentPlayer != null && !currentPlayer.UIGridView.IsReady())
            {
                toShow = localPlayer.playerId == m_Game.currentPlayerTurn ? 1 : 0;
            }

            return (invert) ? 1 - toShow : toShow;
        }

        private float _InvertPos(float pos)
        {
            return (0);
        }

        /// <summary>
        /// Skips entirely while any of the four main views is missing, and refreshes nothing until
        /// the game has a current turn id.
        /// </summary>
        public void Refresh(bool instant)
        {
            if (m_DefenseGrid == null || m_OffenseGrid == null ||
                m_OpponentView == null || m_PlayerView == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(m_Game.currentPlayerTurn))
            {
                m_OffenseGrid.Refresh(instant);
                m_DefenseGrid.Refresh(instant);

                m_PlayerView.Refresh(instant);
                m_OpponentView.Refresh(instant);
                m_TurnView.Refresh(instant);
            }
        }

        /// <summary>
        /// False until all four main views exist; after that, every child view, the turn view
        /// included, must report ready.
        /// </summary>
        public bool IsReady()
        {
            if (m_DefenseGrid == null || m_OffenseGrid == null ||
                            m_OpponentView == null || m_PlayerView == null)
            {
                return false;
            }

            return (m_DefenseGrid.IsReady() &&
                    m_OffenseGrid.IsReady() &&
                    m_PlayerView.IsReady() &&
                    m_OpponentView.IsReady() &&
                    m_TurnView.IsReady());
        }
    }
}
