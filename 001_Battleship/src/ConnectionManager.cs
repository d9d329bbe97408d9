/*
 * Polls internet reachability on a fixed-step timer by pinging a configurable target with a 2 s
 * timeout, and broadcasts results through EventManager. Once Start sets m_Init, each FixedUpdate
 * counts the cooldown down and issues a check when it drops below zero. A failure is applied at
 * once. A recovery from offline is applied only after a forced second check 2 s later, and
 * m_OnDoubleCheck holds off the regular timer meanwhile. m_PrevState keeps the last applied state,
 * so the up and down events fire only on transitions.
 */
using FENLEREN.Core;
using FENLEREN.Utils;
using System.Collections;
using Battleship.UI.MenuSystem;
using UnityEngine;
using FENLEREN.UI;

namespace Battleship {
	public class ConnectionManager : MonoBehaviour {
		private static ConnectionManager	s_Instance;
		public static ConnectionManager		Instance { get { return s_Instance; } }

		public bool connected { get; private set; }

		/// <summary>
		/// CONNECTION_UPDATE carries the bool status, while the up and down events carry null.
		/// </summary>
		public static string				CONNECTION_UPDATE = "ConnectionUpdate";
		public static string				CONNECTION_UPDATE_UP = "ConnectionUpdateUp";
		public static string				CONNECTION_UPDATE_DOWN = "ConnectionUpdateDown";

		[SerializeField]
		private float						m_CheckInterval;
		public float						checkInterval {
			get {
				return m_CheckInterval;
			}
			set {
				m_CheckInterval = value;
			}
		}

		[SerializeField]
		private string						m_PingTarget = "8.8.8.8";

		[SerializeField]
		private bool						m_SendAllChecks;

		[SerializeField]
		private bool						m_SendOnConnUp;

		[SerializeField]
		private bool						m_SendOnConnDown;

		/// <summary>
		/// Seconds until the next timed check, reduced by fixedDeltaTime on each fixed step.
		/// </summary>
		private float						m_Cooldown;
		/// <summary>
		/// Starts true so that the first failed check counts as a drop.
		/// </summary>
		private bool						m_PrevState = true;

		private bool						m_Init;

		private bool						m_OnDoubleCheck;

		private void Awake() {
			s_Instance = this;
		}

		/////////////////////////////////////////////////////////////
		private void Start() {
			m_Cooldown = m_CheckInterval;
			m_Init = true;
			// Assumed online until the first check says otherwise.
			connected = true;
		}

		/////////////////////////////////////////////////////////////
		public void WarnConnectionLost() {
			// Immediately set conn state to reconnect
			m_PrevState = false;
			// Only m_PrevState changes here, so if the next check succeeds it sends
			// CONNECTION_UPDATE_UP when that event is enabled.
			m_Cooldown = m_CheckInterval;
		}

		/////////////////////////////////////////////////////////////
		public void ManualConnectionCheck() {
			FENLEREN.Utils.Web.CheckConnection((status) => {
				_OnConnectionCheck(status);
			}, m_PingTarget, 2f);
			// Resetting the cooldown stops the timer from issuing another check right after this
			// one.
			m_Cooldown = m_CheckInterval;
		}

		/////////////////////////////////////////////////////////////
		private void FixedUpdate() {
			if (_ShouldCheck()) {
				_ConnectionCheck();
			}
		}

		/////////////////////////////////////////////////////////////
		private void _ConnectionCheck(bool force = false) {
			// The force flag bypasses both the cooldown and the double-check gate, and is used by
			// the recheck. Example: with a 5 s interval and a 0.02 s step, a check fires after a
			// little over 250 steps.
			if ((m_Cooldown < 0 && !m_OnDoubleCheck) || force) {
				FENLEREN.Utils.Web.CheckConnection((status) => {
					_OnConnectionCheck(status);
				}, m_PingTarget, 2f);
				m_Cooldown = m_CheckInterval;
			} else {
				m_Cooldown -= UnityEngine.Time.fixedDeltaTime;
			}
		}

		/////////////////////////////////////////////////////////////
		private void _OnConnectionCheck(bool status) {
			// Only offline-to-online needs confirmation, so the first success starts the recheck
			// and the recheck's success is applied. Any failure is applied immediately and clears
			// the recheck flag.
			if (!connected && status) {
				if (!m_OnDoubleCheck) {
					StartCoroutine(DoDoubleCheck());
				} else {
					SetConnectionStatus(status);
				}
			} else {
				SetConnectionStatus(status);
			}
		}

		private void SetConnectionStatus(bool status) {
			m_OnDoubleCheck = false;
			connected = status;
			_SendEvents(status);
			// Set after _SendEvents so that the events compare the new status against the old one.
			m_PrevState = status;
		}

		private IEnumerator DoDoubleCheck() {
			m_OnDoubleCheck = true;
			yield return new WaitForSeconds(2f);
			_ConnectionCheck(true);
		}

		/////////////////////////////////////////////////////////////
		private void _SendEvents(bool status) {
			if (m_SendAllChecks) {
				EventManager.Instance.SendEvent(CONNECTION_UPDATE, status);
			}

			// UP is sent only for a down-to-up change, and DOWN only for the reverse.
			if (m_SendOnConnUp && !(m_PrevState)) {
				if (status) {
					EventManager.Instance.SendEvent(CONNECTION_UPDATE_UP, null);
				}
			}

			if (m_SendOnConnDown && m_PrevState) {
				if (!status) {
					EventManager.Instance.SendEvent(CONNECTION_UPDATE_DOWN, null);
				}
			}
		}

		/////////////////////////////////////////////////////////////
		private bool _ShouldCheck() {
			// No checks run until Start has set m_Init.
			return m_Init;
		}

		public void LostConnectionPopup() {
			if (!AppController.s_Quitting) {
				// The popup has an empty title and a translated message.
				Popup<InfoPopup>.Show(new PopupArgs("", Battleship.Utils.GetTranslation("PopUp/Text/NoConnection", false)), MenuAnimator.EAnimation.NoOverride);
			}
		}

		private void OnMessageBoxButtonClicked(MessageBox mb, string buttonName) {
			if (buttonName == "OK") {
				// Pressing OK while offline triggers a fresh check, and while online it re-sends
				// UP.
				if (!ConnectionManager.Instance.connected) {
					ConnectionManager.Instance.ManualConnectionCheck();
				} else {
					EventManager.Instance.SendEvent(CONNECTION_UPDATE_UP, null);
				}
			}
		}
	}//class
}//namespace
