/*
 * Sends the local player's challenge actions and ready state to the GameSparks backend as log
 * events, and passes action requests from other players to per-player callbacks. Action requests
 * go out one at a time. m_RequestInFlight marks the single slot, later requests wait in
 * m_RequestsPool, and a success callback or an error response frees the slot and sends the next
 * queued one. Every response goes to the shared GSChallenges object, which calls back into
 * _DoActionCallback, and a nonzero code there resends the same request. Acks and ready requests
 * skip the queue, and a ready request empties it first.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using JetBrains.Annotations;
using FENLEREN;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.GameSparks
{
    public class GSChallengeActions
    {
        #region Private Fields

        /// <summary>
        /// Supplies the current challenge id and the request timeout, and receives every response
        /// through RequestResponse.
        /// </summary>
        [NotNull] private readonly GSChallenges m_Challenges;
        /// <summary>
        /// Action requests waiting for the in-flight one, each paired with its caller's callback
        /// and sent first in, first out.
        /// </summary>
        [NotNull] private readonly Queue<KeyValuePair<LogEventRequest, Action<int, object[]>>> m_RequestsPool;
        /// <summary>
        /// Set when an action request is sent and cleared only by _SendNextPooled; acks and ready
        /// requests neither check nor change it.
        /// </summary>
        private bool m_RequestInFlight;

        #endregion

        #region Public Properties

        public string currentChallengeId => m_Challenges.currentChallengeId;

        #endregion

        #region Construction / Destruction

        public GSChallengeActions([NotNull] GSChallenges c)
        {
            m_Challenges = c;

            m_RequestsPool = new Queue<KeyValuePair<LogEventRequest, Action<int, object[]>>>();
        }

        #endregion

        #region Session ActionRequests

        /// <summary>
        /// Keyed by the sending player's id, with at most one callback per player.
        /// </summary>
        [NotNull] private readonly Dictionary<string, Action<GSMessage>> m_OnActionRequestCallbacks =
            new Dictionary<string, Action<GSMessage>>();

        /// <summary>
        /// The first callback registered for a player stays and later ones are only logged, so call
        /// ClearActionRequestCallbacks before replacing one.
        /// </summary>
        public void SetOnActionRequestCallback(string playerId, Action<GSMessage> callback)
        {
            if (!m_OnActionRequestCallbacks.ContainsKey(playerId))
            {
                m_OnActionRequestCallbacks.Add(playerId, callback);
            }
            else
            {
                M.LogWarningF("GS.GSChallengeActions", "Callbacks already set up for player {0}", playerId);
            }
        }

        public void ClearActionRequestCallbacks()
        {
            m_OnActionRequestCallbacks.Clear();
        }

        /// <summary>
        /// Acknowledges message mid at index midx. It is sent at once, outside the queue, so a
        /// pending action request does not hold it back.
        /// </summary>
        public void SendAckRequest(string cid, [NotNull] string mid, int midx)
        {
            M.Log("GS.GSChallengeActions", "_SendAckRequest " + cid + " " + mid);
            var req = new LogEventRequest();
            req.SetEventKey("AckRequest");
            req.SetEventAttribute("cid", cid);
            req.SetEventAttribute("mid", mid);
            req.SetEventAttribute("midx", midx);
            req.Send(resp => m_Challenges.RequestResponse(resp, null, null)); // no callback or queueing - ack doesn't trigger third request.
        }


        public void ReceivedActionRequest(GSMessage message)
        {
            // Both ids come from the message's data object, and a message for any other challenge
            // is dropped without a log.
            var playerId = message.BaseData.GetGSData("data").GetString("playerId");
            var challengeId = message.BaseData.GetGSData("data").GetString("challengeId");
            if (currentChallengeId == challengeId)
            {
                // The server's echo of this player's own action is only logged, and an action from
                // a player with no registered callback is ignored.
                if (playerId != Singleton<GameSparksService>.Instance.playerId)
                {
                    if (m_OnActionRequestCallbacks.ContainsKey(playerId))
                    {
                        m_OnActionRequestCallbacks[playerId].Invoke(message);
                    }
                }
                else
                {
                    M.Log("GS.GSChallengeActions", "message sent by this player");
                }
            }
        }

        public void DoActionRequest(string cid, string actionId, string json, Action<int, object[]> callback)
        {
            M.Log("GS.GSChallengeActions", "DoActionRequest " + cid + " " + actionId);

            // The message id joins the UTC tick count, the local player's string form and the
            // action id with underscores, so actions sent at different ticks get different ids.
            var messageId = DateTime.UtcNow.Ticks.ToString() + "_" + Singleton<GameController>.Instance.GetLocalPlayer() + "_" + actionId;

            var req = new LogEventRequest();
            req.SetEventKey("ActionRequest");
            // Durable, with the challenge's timeout; the json payload is attached as structured
            // GSRequestData rather than as a plain string.
            req.SetDurable(true);
            req.SetEventAttribute("challengeId", cid);
            req.SetEventAttribute("messageId", messageId);
            req.SetEventAttribute("json", new GSRequestData(json));
            req.SetEventAttribute("actionId", actionId);
            req.SetMaxResponseTimeInMillis(m_Challenges.requestTimout);

            _DoActionRequest(req, callback);
        }

        /// <summary>
        /// A request is sent at once only when none is in flight. Otherwise it waits behind the
        /// queued ones, and an identical request/callback pair is not queued twice.
        /// </summary>
        void _DoActionRequest(LogEventRequest req, Action<int, object[]> callback)
        {
            // A request made while another is still in flight waits in the queue.
            if (!m_RequestInFlight)
            {
                m_RequestInFlight = true;
                req.Send(response =>
                {
                    // RequestResponse returns before any callback on an error, so the slot is freed here.
                    if (response.HasErrors)
                        _SendNextPooled();
                    m_Challenges.RequestResponse(response, callback, _DoActionCallback, req);
                });
            }
            else
            {
                // The pair counts as already queued only when both the request and the callback
                // compare equal to a queued entry.
                var requestInfo = new KeyValuePair<LogEventRequest, Action<int, object[]>>(req, callback);
                if (!m_RequestsPool.Contains(requestInfo))
                {
                    M.Log("GS.GSChallengeActions", "enqueuing request " + req.JSONString);
                    m_RequestsPool.Enqueue(requestInfo);
                }
            }
        }

        void _DoActionCallback(int retCode, object[] args)
        {
            // args is read as the response, the caller's callback and the original request, in
            // that order, as RequestResponse hands them back.
            var obj = args[0] as GSTypedResponse;
            var callback = args[1] as Action<int, object[]>;
            M.Log("GS.GSChallengeActions", "_DoActionCallback " + retCode + " " + obj.JSONString);
            // On success the caller gets the response first, and only then is the slot freed for
            // the next queued request.
            if (retCode == 0)
            {
                if (callback != null)
                    callback(0, new object[] { obj });
                _SendNextPooled();
            }
            else
            {
                // On failure the same request object is resent and the slot stays taken, so queued
                // requests keep waiting until it succeeds or returns an error.
                var req = args[2] as LogEventRequest;
                M.Log("GS.GSChallengeActions", "Retry DoActionRequest " + req.JSONString);
                req.Send(
                    response => m_Challenges.RequestResponse(response, callback, _DoActionCallback, req));
            }
        }

        /// <summary>
        /// Each response sends at most one queued request, so queued actions go out one per
        /// response, in order.
        /// </summary>
        void _SendNextPooled()
        {
            // The flag is cleared first so that _DoActionRequest sends the dequeued request
            // instead of queueing it again.
            m_RequestInFlight = false;
            if (m_RequestsPool.Count > 0)
            {
                var requestInfo = m_RequestsPool.Dequeue();
                M.Log("GS.GSChallengeActions", "executing pooled request " + requestInfo.Key.JSONString);
                _DoActionRequest(requestInfo.Key, requestInfo.Value);
            }
        }

        #endregion

        #region Session Responses

        public void SetPlayerReadyRequest([NotNull] Data.Game game)
        {
            // The local player's state is serialized with Unity's JsonUtility and becomes the
            // ready payload.
            var gamePlayer = JsonUtility.ToJson(game.GetLocalPlayer());
            _SetPlayerReadyRequest(currentChallengeId, gamePlayer);
        }

        void _SetPlayerReadyRequest(string cid, string gamePlayer)
        {
            M.Log("GSChallengeActions", "SetPlayerReadyRequest " + cid);

            var req = new LogEventRequest();

            // Action requests still waiting are thrown away before the ready request is sent,
            // while the in-flight flag is left as it is.
            m_RequestsPool.Clear();

            req.SetEventKey("SetPlayerReadyRequest");
            req.SetEventAttribute("challengeId", cid);
            req.SetEventAttribute("json", gamePlayer);
            req.SetDurable(true);
            req.SetMaxResponseTimeInMillis(m_Challenges.requestTimout);

            req.Send(
                response => m_Challenges.RequestResponse(
                    response,
                    _SetPlayerReadyCallback,
                    null
                ));
        }

        /// <summary>
        /// A nonzero code rebuilds the ready request from the game GameController holds now, so it
        /// is sent again until a response gives code 0.
        /// </summary>
        void _SetPlayerReadyCallback(int retCode, object[] obj)
        {
            if (retCode != 0)
            {
                SetPlayerReadyRequest(Singleton<GameController>.Instance.GetGame());
            }
        }

        #endregion
    }
}
