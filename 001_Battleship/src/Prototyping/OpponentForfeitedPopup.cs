/*
 * Connects the popup's continue and end buttons to callbacks supplied by the caller, each of which
 * receives the game.
 */
using Battleship.Data;
using Battleship.GameLogic.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Prototyping
{
    public class OpponentForfeitedPopup : MonoBehaviour
    {
        [SerializeField]
        private Button m_ContinueButton;
        [SerializeField]
        private Button m_EndGameButton;

        public void Show(Game game, System.Action<Game> continueGame, System.Action<Game> endGame)
        {
            // Listeners are added on every Show and never removed, so showing the same instance
            // twice makes each button fire its callback twice.
            m_ContinueButton.onClick.AddListener(() =>
            {
                continueGame(game);
            });

            m_EndGameButton.onClick.AddListener(() =>
            {
                endGame(game);
            });
        }
    }
}
