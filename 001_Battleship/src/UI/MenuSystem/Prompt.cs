/*
 * General Yes/No prompt kept above other canvases. Awake wires whichever of the Yes and No buttons
 * are assigned and caches this object's Canvas. Update then forces its sorting order every frame.
 * A click closes the prompt, then runs the matching callback or logs a warning if none is set.
 */
using Battleship.Audio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Battleship.UI.MenuSystem
{
    public class Prompt : Popup<Prompt>
    {
        [SerializeField]
        private Button m_YesButton;
        [SerializeField]
        private Button m_NoButton;

        [SerializeField]
        private Button m_YesButtonSwitch;
        [SerializeField]
        private Button m_NoButtonSwitch;
        
        public System.Action onYesCallback;
        public System.Action onNoCallback;

        private Canvas c;

        protected override void Awake()
        {
            base.Awake();
            if (m_YesButton != null)
            {
                m_YesButton.onClick.AddListener(OnYesClicked);
            }

            if (m_NoButton != null)
            {
                m_NoButton.onClick.AddListener(OnNoClicked);
            }

            // Null when this object has no Canvas; Update then skips the sorting order.
            c = GetComponent<Canvas>();
        }

        protected override void Update()
        {
            base.Update();

            if (c != null)
            {
                // Reapplied each frame after base.Update, so a change made elsewhere lasts at most
                // one frame; a higher order draws over canvases with lower ones.
                c.sortingOrder = 100;
            }
        }

        private void OnYesClicked()
        {
            // The callback runs only after Close has been called.
            Prompt.Close();
            if (onYesCallback != null)
            {
                onYesCallback();
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("UI.Prompt", "No callback assigned! Make sure you set the callback correctly.");
            }
        }

        private void OnNoClicked()
        {
            Prompt.Close();

            if (onNoCallback != null)
            {
                onNoCallback();
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("UI.Prompt", "No callback assigned! Make sure you set the callback correctly.");
            }
        }
    }
}
