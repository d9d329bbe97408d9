/*
 * Shows feedback messages for one player, one at a time, in a text panel with an optional action
 * icon and a player or opponent background. PushMessage adds text messages or GameAction messages
 * to a queue as ActionFeedback objects and returns them, so callers can poll IsFinished. The
 * GameAction overload filters by action type, client type and acting player. Update takes the next
 * message whenever the label is empty and counts its display time. It clears the label when that
 * time is exceeded and shows or hides the panel once any show delay has run out. Init must supply
 * the game and player id before action messages are pushed or shown.
 */
using Battleship.Data;
using Battleship.Data.Action;
using FENLEREN.Debugging;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIPlayerFeedback : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Message = null;
        [SerializeField] Sprite m_PlayerBgSprite = null;
        [SerializeField] Sprite m_OpponentBgSprite = null;
        [SerializeField] Image m_FeedbackBg;
        [SerializeField] Image m_ActionIcon = null;
        [SerializeField] GameObject m_MessageContainer = null;

        /// <summary>
        /// Used only to decide whether a pushed action is this player's own.
        /// </summary>
        private string m_PlayerId;
        /// <summary>
        /// Time the current text has been on screen; it is reset when the message expires or is
        /// cleared.
        /// </summary>
        private float m_DisplayTime = 0;
        private ActionFeedback m_CurrentMessage = null;

        private Queue<ActionFeedback> m_Messages = new Queue<ActionFeedback>();

        private Dictionary<string, Sprite> m_CachedIcons = new Dictionary<string, Sprite>();

        private Game m_Game;

        public bool IsShowingMessage
        {
            get
            {
                // An empty label, an empty queue and a hidden container together count as idle; a
                // missing label always reads as not showing.
                return m_Message != null && (m_Message.text != "" || MessagesInQueue > 0 || m_MessageContainer.gameObject.activeSelf);
            }
        }

        public int MessagesInQueue
        {
            get
            {
                if(m_Messages != null)
                {
                    return m_Messages.Count;
                }
                else
                {
                    return 0;
                }
                
            }
        }

        public void Init(Game game, string playerId)
        {
            m_Game = game;
            m_PlayerId = playerId;
        }

        public void Show(bool show)
        {
            m_MessageContainer.SetActive(show);
        }

        public void SetFeedbackPanelPosition(Vector3 gridPlaceholderPos, float overrideY = 0)
        {
            if (m_MessageContainer != null)
            {
                // An overrideY of 0 means keep the current y, so y cannot be forced to 0; e.g. a
                // placeholder at x 120 with overrideY 0 moves the panel to x 120 and keeps its y
                // and z.
                m_MessageContainer.transform.position = new Vector3(gridPlaceholderPos.x, overrideY == 0 ? m_MessageContainer.transform.position.y : overrideY, m_MessageContainer.transform.position.z);
            }
        }

        public void ClearMessages()
        {
            // Queued and current messages are marked finished, so anyone polling IsFinished stops
            // waiting; emptying the label lets Update take the next message.
            foreach (ActionFeedback queued in m_Messages)
            {
                queued.finished = true;
            }
            m_Messages.Clear();
            if (m_CurrentMessage != null)
            {
                m_CurrentMessage.finished = true;
                m_Message.text = "";
                m_DisplayTime = 0;
            }
        }

        public Feedback.IFeedback PushMessage(string message, float displayTime, bool clearOthers, float delayTimeToShow = 0)
        {
            if (clearOthers)
            {
                ClearMessages();
            }           

            // A text-only message carries no action, and Update shows it without an icon on the
            // player background.
            ActionFeedback newMessage = new ActionFeedback(null, message, displayTime, delayTimeToShow);

            m_Messages.Enqueue(newMessage);
            
            return newMessage;
        }

        public Feedback.IFeedback PushMessage(GameAction action, bool clearOthers = false, float displayTime = 1.5f, float delayTimeToShow = 0)
        {
            if(clearOthers)
            {
                ClearMessages();
            }

            bool isPlayerAction = action.playerId == m_PlayerId;

            // Types EG and DS are never queued, and a local multiplayer client queues nothing; the
            // player's own actions are skipped except on the local multiplayer host, and filtered
            // actions return null.
            if (action.type != "EG" && action.type != "DS" && m_Game.ClientType != EClientType.LocalMultiplayerClient)
            {
                if (!isPlayerAction || m_Game.ClientType == EClientType.LocalMultiplayerHost)
                {
                    ActionFeedback newMessage = new ActionFeedback(action, action.GetFeedbackString(m_Game, m_Game.ClientType == EClientType.LocalMultiplayerHost), displayTime, delayTimeToShow);

                    m_Messages.Enqueue(newMessage);

                    return newMessage;
                }
            }

            return null;
        }

        private Sprite _LoadActionIcon(string name, string actionId)
        {
            Sprite icon = null;

            if (m_CachedIcons.ContainsKey(name))
            {
                try
                {
                    m_CachedIcons.TryGetValue(name, out icon);
                }
                catch (System.Exception)
                {
                    M.LogErrorF("UI.UIPlayerFeedback", "Error fetching cached icon {0}. Reloading from resources.", name);
                    // If reading the cache fails, the icon is loaded from resources instead.
                    return UI.ResourceManager.LoadAbilityTexture(name, actionId);
                }                
            }
            else
            {
                icon = UI.ResourceManager.LoadAbilityTexture(name, actionId);
            }

            return icon;
        }

        private string _GetResourceNameForAction(GameAction action)
        {
            // For example, an opponent's action of type AB gives IconOpponentAB.
            return string.Format("Icon{0}{1}", action.playerId == m_Game.GetLocalPlayer().playerId ? "Player" : "Opponent", action.type.ToString());
        }

        private void Update()
        {
            float currentDuration = 1.5f;
            float delay = 0;

            // An empty label means no message is on screen, so the next queued one is taken.
            if (m_Message.text == "" && m_Messages.Count > 0)
            {
                ActionFeedback newMessage = m_Messages.Dequeue();
                if (newMessage.action == null)
                {
                    m_ActionIcon.gameObject.SetActive(false);
                    m_FeedbackBg.sprite = m_PlayerBgSprite;
                }
                else
                {
                    // ET and DS actions get no icon; other types show one only if loading returns
                    // a sprite.
                    if (newMessage.action.type != "ET" && newMessage.action.type != "DS")
                    {
                        string resourceName = _GetResourceNameForAction(newMessage.action);
                        Sprite icon = _LoadActionIcon(resourceName, newMessage.action.type.ToString());
                        m_ActionIcon.gameObject.SetActive(icon != null);
                        m_ActionIcon.sprite = icon;
                    }
                    else
                    {
                        m_ActionIcon.gameObject.SetActive(false);
                    }

                    // The background is chosen against the game's local player, not m_PlayerId.
                    m_FeedbackBg.sprite = newMessage.action.playerId == m_Game.GetLocalPlayer().playerId ? m_PlayerBgSprite : m_OpponentBgSprite;
                }

                m_Message.text = newMessage.message;
                m_CurrentMessage = newMessage;                
            }

            if (m_CurrentMessage != null)
            {
                currentDuration = m_CurrentMessage.displayTime;
                delay = m_CurrentMessage.delayTimeToShow;
            }

            if (m_Message.text != "")
            {
                // Display time also runs during the show delay; e.g. a display time of 1.5 with a
                // delay of 0.5 leaves the panel visible for roughly the last second.
                m_DisplayTime += Time.deltaTime * Time.timeScale;
            }

            // A display time of 0 never expires, and the default of 1.5 applies only before any
            // message has been taken.
            if (m_DisplayTime > currentDuration && currentDuration != 0)
            {
                m_CurrentMessage.finished = true;
                m_Message.text = "";
                m_DisplayTime = 0;               
            }

            // While a delay remains, Show is not called and the panel keeps its previous
            // visibility; the delay is counted down on the current message itself.
            if(delay <= 0)
            {
                Show(m_Message.text != "");
            }
            else
            {
                m_CurrentMessage.delayTimeToShow -= Time.deltaTime * Time.timeScale;
            }
        }

        /// <summary>
        /// Queue entry and the IFeedback handle returned to callers; finished is set when the
        /// message expires or is cleared.
        /// </summary>
        public class ActionFeedback : Feedback.IFeedback
        {
            public GameAction action;
            public string message;
            public bool finished;
            public float displayTime;
            public float delayTimeToShow;

            public ActionFeedback(GameAction a, string msg, float time, float delayTime)
            {
                action = a;
                message = msg;
                finished = false;
                displayTime = time;
                delayTimeToShow = delayTime;
            }

            public void OnStart()
            {

            }

            public void OnEnd()
            {

            }

            public void OnUpdate()
            {

            }

            public bool IsFinished()
            {
                return finished;
            }
        }
    }
}
