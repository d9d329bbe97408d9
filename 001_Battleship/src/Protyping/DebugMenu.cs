/*
 * Debug menu that hides its parent object at start and can end the running game through
 * GameController.
 */
using Battleship.View;
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Protyping
{
    public class DebugMenu : MonoBehaviour
    {
        public GameObject m_SetupMenu;

        [SerializeField] private Button m_EndGameButton;

        private void Start()
        {
            transform.parent.gameObject.SetActive(false);
        }

        public void EndGame()
        {
            // EndGame is called only when a game exists.
            if (Singleton<GameController>.Instance.GetGame() != null)
                Singleton<GameController>.Instance.EndGame();
        }
    }
}
