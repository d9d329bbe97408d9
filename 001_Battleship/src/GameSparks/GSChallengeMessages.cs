/*
 * Binds the GameSparks challenge message listeners to handlers on this object and passes two kinds
 * to the game. A started challenge and an issued challenge are handed to the service's challenges
 * handler. Those two keep the hash of each handled message's JSON text and drop a message whose
 * hash is already stored, while all other handlers only log.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Core;
using JetBrains.Annotations;
using FENLEREN;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.GameSparks
{
    public class GSChallengeMessages
    {
        /// <summary>
        /// Hash codes of JSON strings already handled by the started and issued handlers. Entries
        /// are only added and never removed, so each one stays for the object's life.
        /// </summary>
        [NotNull] private readonly List<int> m_HandledMessageHashCodes;

        public GSChallengeMessages()
        {
            m_HandledMessageHashCodes = new List<int>();
        }

        public void Init(GSChallenges gsChallenges)
        {
            M.Log("GS.ChallengeMessages", "Init");

            // Each Listener is assigned with =, so calling Init again replaces these handlers
            // rather than adding a second set.
            ChallengeExpiredMessage.Listener = _GameSparksChallengeExpired;
            ChallengeAcceptedMessage.Listener = _GameSparksChallengeAccepted;
            ChallengeChangedMessage.Listener = _GameSparksChallengeChanged;
            ChallengeDeclinedMessage.Listener = _GameSparksChallengeDeclined;
            ChallengeWithdrawnMessage.Listener = _GameSparksChallengeWithdrawn;
            ChallengeIssuedMessage.Listener = _GameSparksChallengeIssued;
            ChallengeWonMessage.Listener = _GameSparksChallengeWon;
            ChallengeLostMessage.Listener = _GameSparksChallengeLost;
            ChallengeDrawnMessage.Listener = _GameSparksChallengeDrawn;
            ChallengeJoinedMessage.Listener = _GameSparksChallengeJoined;
            ChallengeStartedMessage.Listener = _GameSparksChallengeStarted;
        }

        /// <summary>
        /// Only logs the raw JSON of the message.
        /// </summary>
        internal void ReceivedMessage(GSMessage message)
        {
            M.Log("GS.ChallengeMessages", "ReceivedMessage\n" + message.JSONString);
        }

        /// <summary>
        /// Serializable, so Unity's JsonUtility can fill extCode from a JSON field of the same
        /// name.
        /// </summary>
        [Serializable]
        public class MessageTurnActionData
        {
            public string extCode;
        }

        void _GameSparksChallengeStarted(ChallengeStartedMessage obj)
        {
            // A message resent with identical JSON text gives the same hash and is caught here.
            // The hash is stored before forwarding, so a repeat that arrives during forwarding is
            // also stopped.
            var hash = obj.JSONString.GetHashCode();
            if (m_HandledMessageHashCodes.Contains(hash))
            {
                M.LogWarning("GS.ChallengeMessages", "_GameSparksChallengeStarted Message was duplicated - breaking " + hash);
                return;
            }

            m_HandledMessageHashCodes.Add(hash);
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeStarted");
            Singleton<GameSparksService>.Instance.gsChallengesHandler.ChallengeStarted(obj);
        }

        void _GameSparksChallengeJoined(ChallengeJoinedMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeJoined");
        }

        void _GameSparksChallengeDrawn(ChallengeDrawnMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeDrawn");
        }

        void _GameSparksChallengeLost(ChallengeLostMessage obj)
        {
            // Wins and losses only log their script data and change no game state.
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeLost " + obj.ScriptData.JSON);
        }

        void _GameSparksChallengeWon(ChallengeWonMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeWon " + obj.ScriptData.JSON);
        }

        void _GameSparksChallengeIssued(ChallengeIssuedMessage obj)
        {
            // Uses the same duplicate check as started messages. A new issued challenge is
            // forwarded to the handler's AcceptChallengeRequest.
            var hash = obj.JSONString.GetHashCode();
            if (m_HandledMessageHashCodes.Contains(hash))
            {
                M.LogWarning("GS.ChallengeMessages", "_GameSparksChallengeIssued Message was duplicated - breaking " + hash);
                return;
            }

            m_HandledMessageHashCodes.Add(hash);
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeIssued");
            Singleton<GameSparksService>.Instance.gsChallengesHandler.AcceptChallengeRequest(obj);
        }

        void _GameSparksChallengeWithdrawn(ChallengeWithdrawnMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeWithdrawn");
        }

        void _GameSparksChallengeDeclined(ChallengeDeclinedMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeDeclined");
        }

        void _GameSparksChallengeChanged(ChallengeChangedMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeChanged");
        }

        void _GameSparksChallengeAccepted(ChallengeAcceptedMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeAccepted");
        }

        void _GameSparksChallengeExpired(ChallengeExpiredMessage obj)
        {
            M.Log("GS.ChallengeMessages", "_GameSparksChallengeExpired");
        }
    }
}
