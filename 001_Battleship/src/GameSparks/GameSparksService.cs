/*
 * A singleton that starts the GameSparks connection, owns the GSAuth and GSChallenges helpers, and
 * routes every incoming server message. Init must run first: it enables the library component,
 * installs the global message handler and builds both helpers with a 5000 ms timeout. Incoming
 * messages are dropped when their JSON text hashes the same as one already seen. They can update
 * the cached server time, and they are then dispatched by extCode to the challenge handler.
 * ActionRequest messages must also arrive in strict index order, tracked in m_Messages.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using FENLEREN;
using FENLEREN.Debugging;
using Battleship.Facebook;
using FENLEREN.Utils;
using Battleship.Data;
using GameSparks.Core;
using Battleship.UI.MenuSystem;

namespace Battleship.GameSparks
{
    public class GameSparksService : Singleton<GameSparksService>
    {
		// const
		private const int GS_REQUEST_TIMEOUT_MILLIS = 5000;

		// get / set
		public DateTime serverTimeUTC { get; private set; }

		// members
        public GSChallenges gsChallengesHandler { get; private set; }
        public GSAuth gsAuth { get; private set; }

        /// <summary>
        /// These read through gsAuth, so they throw a NullReferenceException until Init has created
        /// it.
        /// </summary>
        public string playerId { get { return gsAuth.playerId; } }
        public string playerDisplayName { get { return gsAuth.playerDisplayName; } }
        public string playerUserName { get { return gsAuth.playerUserName; } }

        public void Init()
        {
            M.Log ("GS.Service", "Init");
            // Assigning _AllMessages replaces any handler installed before, so only this service
            // receives library messages.
            GetComponent<GameSparksUnity>().enabled = true;
			ClearMessages();

			serverTimeUTC = DateTime.UtcNow;

			global::GameSparks.Api.GSMessageHandler._AllMessages = _HandleGameSparksMessageReceived;

			gsAuth = new GSAuth(GS_REQUEST_TIMEOUT_MILLIS);
			gsChallengesHandler = new GSChallenges(GS_REQUEST_TIMEOUT_MILLIS);
			
			GDPRController.Instance.UpdateUserConsentEvent += _UpdateUserConsentEvent;
		}

		/// <summary>
		/// Withdrawn consent disconnects Facebook, using the default "FB". In both cases
		/// credentials are refreshed with re-authentication, which only happens if the secret
		/// actually changed.
		/// </summary>
		private void _UpdateUserConsentEvent(bool consent) {
			if (!consent) {
				gsAuth.SocialDisconnect();
			}
			
			gsAuth.UpdateUserCredentials(Singleton<GDPRController>.Instance.credentialsName, Singleton<GDPRController>.Instance.credentialsSecret, true);
		}

		
		/// <summary>
		/// Hashes of every message text handled so far. ClearMessages does not empty this list, so
		/// a given text is ignored for the rest of the session.
		/// </summary>
		private List<int> m_HandledMessageHashCodes = new List<int>();
        /// <summary>
        /// Index of the last ActionRequest accepted; -1 means none, so the next accepted index must
        /// be 0.
        /// </summary>
        private int m_Messages = -1;
        private void _HandleGameSparksMessageReceived(global::GameSparks.Api.Messages.GSMessage message)
        {
            M.Log("GS.Service", "_HandleGameSparksMessageReceived: " + message.JSONString);

            int msgHashCode = message.JSONString.GetHashCode();
			// An exact repeat returns here, before the ActionRequest branch, so it is not
			// acknowledged again.
			if (m_HandledMessageHashCodes.Contains(msgHashCode))
			{
				M.LogWarning("GS.Service", "Message was duplicated - breaking " + msgHashCode);
				return;
			}
			m_HandledMessageHashCodes.Add(msgHashCode);

            string msgClass = (string)(message.JSONData["@class"]);
			string msgExtCode = message.BaseData.GetString("extCode");
            M.Log("GS.Service", "_HandleGameSparksMessageReceived " + msgClass + " " + msgExtCode);
			
            long? ts = message.BaseData.GetLong("serverTime");
            if (ts != null)
            {
				// serverTime is milliseconds since the Unix epoch in UTC; for example, 1500 gives
				// the epoch plus 1.5 seconds.
				serverTimeUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((double)ts);
            }

            if (!string.IsNullOrEmpty(msgExtCode))
            {
                switch (msgExtCode)
                {
                    case "ActionRequest":
						string chall_id = message.BaseData.GetGSData("data").GetString("challengeId");
						string message_id = message.BaseData.GetGSData("data").GetString("messageId");
						int midx = message.BaseData.GetGSData("data").GetInt("messageIdx").Value;
                        M.Log("GS.Service", "_HGSMR ActionRequest \nchall: " + chall_id + " id: " + message_id + " idx: " + midx);
						
                        M.Log("GS.Service", "message received: " + midx);
                        // Only midx == m_Messages + 1 is accepted. With m_Messages = 3, index 3
                        // counts as a duplicate, 5 as out of order and 4 is processed. Rejected
                        // indices are still acknowledged so the server stops resending them.
                        if (_MessageIsDuplicated(midx) || _MessageIsOutOfOrder(midx))
                        {
							// just acknowledge
							gsChallengesHandler.SendAckRequest(chall_id, message_id, midx);
							return;
						}
                        M.Log("GS.Service", "Add Message: " + midx);
                        // The index is recorded before the handler runs, so the acknowledgement
                        // below is sent after processing.
                        m_Messages = midx;

                        gsChallengesHandler.ReceivedActionRequest(message);
                        gsChallengesHandler.SendAckRequest(chall_id, message_id, midx);
                        break;

					case "ExitLobby":
                        gsChallengesHandler.ReceivedExitLobby(message);
                        break;

					case "ResetTimer":
                        gsChallengesHandler.ReceivedResetTimer(message);
                        break;

                	case "OutOfTime":
                        gsChallengesHandler.ReceivedOutOfTime(message);
                        break;

					case "ChangeCommander":
                        gsChallengesHandler.ReceivedChangeOppCommander(message);
                        break;

					case "ChangeArena":
                        gsChallengesHandler.ReceivedChangeArena(message);
                        break;

					case "OppLobbyReady":
                        gsChallengesHandler.ReceivedOppLobbyReady(message);
                        break;

					case "OppDeployReady":
                        gsChallengesHandler.ReceivedOppDeployReady(message);
                        break;

					case "OppJoinedGameCode":
                        gsChallengesHandler.ReceivedOppJoinedGameCode(message);
                        break;

					case "LobbyCreated":
                        gsChallengesHandler.ReceivedLobbyCreated(message);
                        break;

					case "ReceivedOppLeftGameCode":
                        gsChallengesHandler.ReceivedOppLeftGameCode(message);
                        break;

					case "ReceivedInvite":
						gsChallengesHandler.ReceivedInvite(message);
						break;

					case "ReceivedCancelInvite":
						gsChallengesHandler.ReceivedCancelInvite(message);
						break;

					case "HOST_ChallengeStarted":
						gsChallengesHandler.HostChallengeStarted(message);
						break;

					case "LMRematch":
                        gsChallengesHandler.ReceivedLMRematchMessage(message);
						break;

					case "LMLobbySync": 
                        gsChallengesHandler.ReceivedLMLobbySyncMessage(message);
						break;

					case "Log":
						M.LogF("GS.Service", "Log: {0} ", message.JSONString);
						break;

                    // Unknown codes are logged as errors and otherwise ignored; messages without
                    // an extCode only update the server time.
                    default:
						M.LogErrorF("GS.Service", "{0} is not a valid extCode!", msgExtCode);
                        break;
                }
            }
        }


        private bool _MessageIsOutOfOrder(int midx)
        {
			if (midx > m_Messages + 1)
			{
				M.LogWarning("GS.Service", "out of order message: " + midx + " should be: " + (m_Messages + 1));
				return true;
			}
			return false;
		}

        private bool _MessageIsDuplicated(int midx)
        {
			if (m_Messages >= midx)
			{
				M.LogWarning("GS.Service", "duplicated message: " + midx);
				return true;
			}
			return false;
		}

        /// <summary>
        /// Call this before a new message sequence so it can start again at index 0.
        /// </summary>
        public void ClearMessages()
        {
			m_Messages = -1;
		}

		/// <summary>
		/// Fills the player's id and display name from the signed-in account before handing it to
		/// the challenge handler.
		/// </summary>
		public void SetGamePlayer(Battleship.Data.GamePlayer p)
		{
			p.playerId = playerId;
			p.playerdisplayName = playerDisplayName;
			gsChallengesHandler.SetGamePlayer(p);
		}
    }
}
