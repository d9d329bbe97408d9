/*
 * Minimap button that briefly shows the local player's own grid during their single-shot turn,
 * then switches back to the opponent's grid. While the own grid is shown, a full-screen click
 * shield is active, the ability buttons are disabled and the action panel is hidden. Either the
 * 3-second timer or a click on the shield returns to the opponent's grid. m_ShowingMap is shared
 * by these paths and by the grid-switch event handler, which sets the visibility of the button and
 * the shield.
 */
using System.Collections;
using Battleship.Data;
using Battleship.GameLogic.Player;
using Battleship.View;
using FENLEREN;
using FENLEREN.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class UIMinimapView : MonoBehaviour 
    {
        [SerializeField]
        private GameObject m_ClickShield;

        Button m_Button;

        [SerializeField]
        private InputIcon m_MinimapInputIcon;

        bool m_ShowingMap;

        public bool IsShowingMinimap { get { return m_ShowingMap; } }

        void Awake()
        {
            m_Button = GetComponent<Button>();
            m_Button.onClick.AddListener(() =>
            {
                if(GameController.Instance.GetGame().GetHumanPlayer() != null)
                {
                    _ShowOwnGrid();
                }
            });

            m_ClickShield.SetActive(false);
            m_ClickShield.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnClickShieldButton();
            });

            // Depends on GameController already having a game with a UIGameView when Awake runs.
            GameController.Instance.GetGame().UIGameView.SwitchGridEvent += _SwitchGridEvent;
        }

        public void OnMinimapClicked()
        {
            _ShowOwnGrid();
        }

        public void OnClickShieldButton()
        {
            Game game = GameController.Instance.GetGame();
            if (game.GetCurrentPlayer() == game.GetHumanPlayer())
            {
                // Stopping by name works because the coroutine was started with its string name;
                // this cancels the pending timed return.
                StopCoroutine("ShowMapCoroutine");
                ReturnToOffensiveGrid();
            }
        }

        private void _SwitchGridEvent(string defId, bool mineTriggered)
        {
            // NumStates is only a starting value that is never SingleShot, so the button stays
            // hidden unless the human is current and in SingleShot.
            GamePlayer.EState playerState = GamePlayer.EState.NumStates;
            Game game = GameController.Instance.GetGame();
            if (game.GetCurrentPlayer() == game.GetHumanPlayer() 
                && game.GetCurrentPlayer().state == GamePlayer.EState.SingleShot)
                playerState = GamePlayer.EState.SingleShot;
            m_ClickShield.SetActive(m_ShowingMap);
            if (m_Button != null)
                m_Button.gameObject.SetActive(playerState == GamePlayer.EState.SingleShot && !mineTriggered);
        }

        void _ShowOwnGrid()
        {
            // The flag stops a second coroutine from starting while the grid is already shown.
            if(!m_ShowingMap)
            {
                M.Log(this.GetType().Name, "_ShowOwnGrid");
                Game game = GameController.Instance.GetGame();
                if (game.GetCurrentPlayer() == game.GetLocalPlayer()
                    && game.GetCurrentPlayer().state == GamePlayer.EState.SingleShot)
                {
                    M.Log(this.GetType().Name, "show player grid");
                    StartCoroutine("ShowMapCoroutine");
                    return;
                }
                M.Log(this.GetType().Name, "do not show player grid");
            }
        }

        IEnumerator ShowMapCoroutine()
        {
            m_ShowingMap = true;

            Game game = GameController.Instance.GetGame();
            string playerId = game.GetLocalPlayer().playerId;
            game.UIGameView.ShowGrid(playerId);
            game.UIGameView.DefenseGridView.RefreshCellAttachments(true, false);
            game.UIGameView.OffenseGridView.RefreshCellAttachments(true, false);

            m_ClickShield.SetActive(true);
            // The local player's Logic must be a HumanPlayerLogic; otherwise the cast gives null
            // and the next line throws.
            UIPlayerInterface uiPlayerInterface = (game.GetLocalPlayer().Logic as HumanPlayerLogic).GetUIPlayerInterface();
            uiPlayerInterface.SetAbilityButtonsState(false);
            uiPlayerInterface.actionPanelCanvasGroup.alpha = 0.0f;

            // WaitForSeconds uses scaled time, so pausing time scale delays the automatic return.
            yield return new WaitForSeconds(3);

            ReturnToOffensiveGrid();
        }

        void ReturnToOffensiveGrid()
        {
            Game game = GameController.Instance.GetGame();
            GamePlayer player = game.GetLocalPlayer();
            // Returns early only when the local player is not the current player and also not in
            // SingleShot.
            if (game.GetCurrentPlayer() != player && player.state != GamePlayer.EState.SingleShot)
                return;
            UIPlayerInterface uiPlayerInterface = (player.Logic as HumanPlayerLogic).GetUIPlayerInterface();
            string playerId = game.GetLocalPlayer().playerId;
            // The local id is replaced by the opponent's id, so the opponent's grid is shown
            // again.
            playerId = game.GetOpponentForPlayer(playerId).playerId;
            game.UIGameView.ShowGrid(playerId);
            game.UIGameView.DefenseGridView.RefreshCellAttachments(false, false);
            game.UIGameView.OffenseGridView.RefreshCellAttachments(false, false);

            m_ShowingMap = false;
            m_ClickShield.SetActive(false);
            // Ability buttons come back on in every mode except Classic.
            uiPlayerInterface.SetAbilityButtonsState(game.GameModifiers.GameMode != EGameMode.Classic);
            uiPlayerInterface.actionPanelCanvasGroup.alpha = 1.0f;
        }
    }
}
