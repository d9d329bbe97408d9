/*
 * Shows short feedback messages one at a time from a queue, each for about one and a half seconds,
 * and hides its first child while no message is displayed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Prototyping
{
    public class PlayerFeedback : MonoBehaviour
    {
        Queue<string> m_Messages = new Queue<string>();

        float m_DisplayTime;

        [SerializeField]
        private Text m_Message;

        private string m_PlayerId;

        public void Init(string playerId)
        {
            m_PlayerId = playerId;
        }

        public void Show(bool show)
        {
            transform.GetChild(0).gameObject.SetActive(show);
        }

        public void PushMessage(string message)
        {
            m_Messages.Enqueue(message);
        }

        public void PushMessage(Data.Action.GameAction action)
        {
            // The prefix depends on whether the action's player matches the id given to Init;
            // before Init, every action reads as the opponent's. Actions of type EG are not shown.
            string m = "You have ";
            if (action.playerId != m_PlayerId)
            {
                m = "Your opponent has ";
            }

            if (action.type != "EG")
            {
                m += action.ToString();
                this.PushMessage(m);
            }
        }

        void Update()
        {
            if(m_Message.text == "" && m_Messages.Count > 0)
            {
                m_Message.text = m_Messages.Dequeue();
            }

            if(m_Message.text != "")
            {
                // Time builds up only while a message is shown. Once it passes 1.5 the text
                // clears, and the next queued message appears on the following frame.
                m_DisplayTime += Time.deltaTime*Time.timeScale;
            }

            if(m_DisplayTime > 1.5f)
            {
                m_Message.text = "";
                m_DisplayTime = 0;
            }

            Show(m_Message.text != "");
        }
    }
}
