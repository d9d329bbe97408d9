/*
 * Counts a match's turn time down from a maximum (60 seconds unless SetTimerValue changes it) and
 * tells the caller when it runs out. The constructor picks the update routine once: Solo uses a
 * stub that never expires unless the opponent info marks a fake multiplayer match, and every other
 * variation uses the countdown. Callers call UpdateTimer each frame and ResetTimer to restart.
 * Crossing six seconds left starts a looping countdown sound and the on-screen warning, and a
 * reset clears the warning and stops the sound while the warning is shown.
 */
namespace Battleship.Data.Logic {
    using System;
    using System.Text;
    using UnityEngine;
    using FENLEREN;
    using FENLEREN.Debugging;
    using global::GameSparks.Api.Messages;
    using Battleship.Audio;

    //*********************************
    public class MatchTimer {
        private float m_Timer;
        private Game m_Game;
        private EVariation m_GameVariation;
        private Func<float, bool> m_UpdateMethod;

        public int currTime{
            get {
                return (int) m_Timer;
            }
        }

		private float m_MaxTime = 60.0f;
		public float maxTime {
			get {
				return m_MaxTime;
			}
		}
		/// <summary>
		/// Changes only the value later resets start from; the running timer is unchanged until
		/// ResetTimer is called.
		/// </summary>
		public void SetTimerValue(float t) {
			m_MaxTime = t;

		}

        private const float WARN_TIME = 6.0f;
        

        //*********************************
        public MatchTimer(Game game) {
            m_Game = game;
            m_GameVariation = game.GameModifiers.Variation;

            switch (m_GameVariation) {
            case EVariation.Solo:
                if (m_Game.OpponentInfo != null && m_Game.OpponentInfo.IsFakeMPMatch) {
                    m_UpdateMethod = _UpdateTimerMP;
                }
                else {
                    m_UpdateMethod = _UpdateTimerSP;
                }
                break;
            default:
                m_UpdateMethod = _UpdateTimerMP;
                break;

            }

            ResetTimer();

        }

        public void ResetTimer(){
            ResetTimer(m_MaxTime);
        }
        
		public void ResetTimer(float timer) {
            m_Timer = timer;
            
                if (Battleship.UI.MenuSystem.MenuManager.Instance.timeWarning) {
                    FENLEREN.Singleton<Battleship.Audio.AudioSystem>.Instance.StopAudioFile(EAudioFile.SoundCountdown5);
                }

                Battleship.UI.MenuSystem.MenuManager.Instance.ToggleTimeWarning(false);
		}

		/// <summary>
		/// A dt of -1 means use Time.deltaTime. Returns true once the timer is at zero or below.
		/// </summary>
		public bool UpdateTimer(float dt = -1.0f) {
			return m_UpdateMethod.Invoke(dt);
		}
        //*********************************
        private bool _UpdateTimerMP(float dt)
        {
            // Ended games and non-Standalone clients never expire here, and the timer does not
            // move.
            if (m_Game.m_Ended) {
                M.Log("MatchTimer", "_UpdateTimerMP game ended");
                return false;
            }

            // Only the Standalone side counts down.
            if (m_Game.ClientType != EClientType.Standalone) {
                return false;
            }

            if (dt == -1.0f) {
                dt = Time.deltaTime;
            }

            _CheckPlayerWarning(dt);

            m_Timer -= dt;

			return (m_Timer <= 0.0f);
        }

        //*********************************
        private void _CheckPlayerWarning(float dt) {
            // Fires once, on the frame that crosses the threshold: 6.2 left with dt 0.3 warns,
            // while 5.9 left does not. A reset above 6 arms it again.
            if (m_Timer > WARN_TIME && ((m_Timer - dt) <= WARN_TIME)) {
                _IssuePlayerWarning();
            }
        }

        //*********************************
        private void _IssuePlayerWarning() {
            M.Log("MatchTimer", "_IssuePlayerWarning");
            FENLEREN.Singleton<Battleship.Audio.AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundCountdown5, true);
            Battleship.UI.MenuSystem.MenuManager.Instance.ToggleTimeWarning(true);
        }

        //*********************************
        private bool _UpdateTimerSP(float dt)
        {
            // The solo timer never counts down and never expires.
            return false;
        }

        //*********************************
        public void SyncGSTime(GSMessage message) {
            // Only logs the message; the timer value is not changed.
            M.Log("MatchTimer", message.JSONString);
        }

        //*********************************
        public string FormattedTime() {
            StringBuilder sb = new StringBuilder();

            int minutes = ((int) m_Timer) / 60;
            int seconds = ((int) m_Timer) % 60;

            string strMinutes = minutes.ToString().PadLeft(2, '0');
            string strSeconds = seconds.ToString().PadLeft(2, '0');

            sb.AppendFormat("{0}:{1}", strMinutes, strSeconds);

            return sb.ToString();
        }

    }
}
