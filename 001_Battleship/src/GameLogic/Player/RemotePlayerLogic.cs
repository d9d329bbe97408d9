/*
 * Connects a remote opponent to the local game. RemotePlayerLogic.Init selects the socket handler
 * when its first constructor argument is a MultiplayerSocketComponent, and the GameSparks handler
 * otherwise. It passes the player, followed by any constructor arguments, to the handler's Init,
 * then registers a callback that runs each received action through m_Game.ExecuteAction in order.
 * The GameSparks handler receives action chains addressed to the player's id and sends local
 * chains back as "CHAIN" requests. The socket handler turns each incoming fire command into one
 * single shot.
 */
using System;
using Battleship.Data;
using GameSparks.Api.Messages;
using UnityEngine;
using GameSparks.Core;
using Battleship.Data.Action;
using System.Collections.Generic;
using Battleship.GameSparks;
using FENLEREN.Debugging;
using SocketIO;

namespace Battleship.GameLogic.Player {
    public class GameSparksRemotePlayerHandler : IRemotePlayerHandler {
        private Action<GameAction[]> m_Callback;

        public void Init(params object[] args) {
            GamePlayer player = args[0] as GamePlayer;

            M.Log("GS.RemotePlayerHandler", "Init " + player.playerId);

            // args[0] must be the GamePlayer; the handler registers for action messages addressed
            // to that player's id.
            FENLEREN.Singleton<GameSparksService>.Instance.gsChallengesHandler.SetOnActionRequestCallback(player.playerId, new Action<GSMessage>(OnActionReceived));
        }

        public void OnAction(Action<GameAction[]> callback) {
            m_Callback = callback;
        }

        /// <summary>
        /// Serialises the whole chain into one JSON string and sends it under the fixed action id
        /// "CHAIN" for the current challenge; the outcome is only logged by OnNotifyCallback.
        /// </summary>
        public void Notify(GameAction[] actionChain) {
            string cId = FENLEREN.Singleton<GameSparksService>.Instance.gsChallengesHandler.currentChallengeId;
            string actionId = "CHAIN";
            string actionJson = ActionFactory.Serialise(actionChain);

            M.LogF("GS.RemotePlayerHandler", "Notify... cid: {0} actionId: {1} json: {2}", cId, actionId, actionJson);

            FENLEREN.Singleton<GameSparksService>.Instance.gsChallengesHandler.DoActionRequest(cId, actionId, actionJson, OnNotifyCallback);
        }

        public void OnActionReceived(GSMessage message) {
            M.Log("GS.RemotePlayerHandler", "OnActionReceived: " + message.BaseData.JSON);

            // The chain is read from data.json.chain, and each entry is deserialised in its
            // original order, so the actions run in the order they were sent.
            List<GSData> chain = message.BaseData.GetGSData("data").GetGSData("json").GetGSDataList("chain");
            List<GameAction> actions = new List<GameAction>();

            for (int i = 0; i < chain.Count; ++i) {
                GameAction action = ActionFactory.Deserialise(chain[i].JSON);
                actions.Add(action);
            }

            // m_Callback is invoked directly, so OnAction must have registered a callback before
            // the first message arrives.
            m_Callback(actions.ToArray());
        }

        private void OnNotifyCallback(int retCode, object args) {
            // A return code of 0 counts as success; any other code is only logged.
            if (retCode == 0) {
                M.Log("GS.RemotePlayerHandler", "notify successful!");
            }
            else {
                M.LogError("GS.RemotePlayerHandler", "notify failed!");
            }
        }
    }

    /// <summary>
    /// JsonUtility reads incoming socket messages into this shape, where coords holds x and then y
    /// as strings.
    /// </summary>
    [System.Serializable]
    public class FireCommand {
        [SerializeField]  public string[] coords;
        [SerializeField]  public string socket = "";
    }

    public class SocketRemotePlayerHandler : IRemotePlayerHandler {
        private Action<GameAction[]> m_Callback;
        private MultiplayerSocketComponent m_Socket;
        private GamePlayer m_Player;

        public void Init(params object[] args) {
            // The argument order is fixed, player first and socket second, which matches the array
            // RemotePlayerLogic builds by putting the player in front.
            m_Player = (GamePlayer)args[0];
            m_Socket = (MultiplayerSocketComponent)args[1];

            m_Socket.SetReceiveCallback(OnMessageReceived);
            M.Log("SocketRemotePlayerHandler", "socket initialized");
        }

        public void OnAction(Action<GameAction[]> callback) {
            m_Callback = callback;
        }

        public void Notify(GameAction[] action) {}

        public void OnMessageReceived(string json) {
            M.Log("SocketRemotePlayerHandler", "msg received: " + json);
            FireCommand fireCommand;

            // JsonUtility throws ArgumentException on malformed JSON; such messages are logged and
            // dropped.
            try {
                fireCommand = JsonUtility.FromJson<FireCommand>(json);
            }
            catch (ArgumentException) {
                M.LogError("SocketRemotePlayerHandler", "invalid fire command");
                return;
            }

            // At least two coordinates are required, and any extra entries are ignored.
            if (fireCommand == null || fireCommand.coords == null || fireCommand.coords.Length < 2) {
                M.LogError("SocketRemotePlayerHandler", "invalid fire command");
                return;
            }

            M.Log("SocketRemotePlayerHandler", fireCommand.coords[0]);

            int x;
            int y;
            // Both values must parse as non-negative integers: ["3","5"] becomes Coord(3, 5),
            // while ["-1","2"] or ["a","2"] is rejected.
            if (!int.TryParse(fireCommand.coords[0], out x) || !int.TryParse(fireCommand.coords[1], out y) || x < 0 || y < 0) {
                M.LogError("SocketRemotePlayerHandler", "invalid fire coordinates");
                return;
            }

            Coord coord = new Coord(x, y);

            // Each valid message becomes one single shot, credited to this handler's player.
            ActionSingleShot shot = new ActionSingleShot(m_Player.playerId, coord);

            m_Callback(new GameAction[1] { shot });
        }
    }

    public class RemotePlayerLogic : PlayerLogic {
        private object[] m_Args;
        private IRemotePlayerHandler m_RemotePlayerHandler;

        public RemotePlayerLogic() { }

        public RemotePlayerLogic(params object[] args) {
            m_Args = args;
        }

        public override void StartTurn() {
            M.Log("RemotePlayerLogic", "StartTurn");

            // Resets the match timer before the shared start-of-turn handling runs.
            m_Game.matchTimer.ResetTimer();

            base.StartTurn();
        }

        public override void Init(Game game, GamePlayer player) {
            base.Init(game, player);

            player.SetLogicTypeEnum(GamePlayer.ELogicType.Remote);

            // Only a socket as the first argument selects the socket handler; no arguments, or any
            // other first argument, selects GameSparks.
            if (m_Args != null && m_Args.Length > 0 && m_Args[0] is MultiplayerSocketComponent) {
                m_RemotePlayerHandler = new SocketRemotePlayerHandler();
            }
            else {
                m_RemotePlayerHandler = new GameSparksRemotePlayerHandler();
            }

            if (m_Args != null) {
                // Builds a new array with the player in front, so [socket] becomes [player,
                // socket], the order the handlers' Init reads.
                object[] args = new object[m_Args.Length + 1];
                args[0] = m_Player;

                Array.Copy(m_Args, 0, args, 1, m_Args.Length);

                m_Args = args;

                m_RemotePlayerHandler.Init(m_Args);
            }
            else {
                m_RemotePlayerHandler.Init(new object[] { m_Player });
            }

            // Received chains are executed immediately, one action at a time, with both
            // ExecuteAction flags false.
            m_RemotePlayerHandler.OnAction((GameAction[] chain) => {
                for (int i = 0; i < chain.Length; ++i) {
                    // execute action
                    m_Game.ExecuteAction(chain[i], false, false);
                }
            });
        }

        public override void Notify(List<GameAction> chain) {
            // The handler exists only after Init, hence the null check.
            if (m_RemotePlayerHandler != null) {
                m_RemotePlayerHandler.Notify(chain.ToArray());
            }
        }
    }
}
