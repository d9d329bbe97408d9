/*
 * Link to a remote player: initialise, register a callback for incoming actions, send actions.
 */
using Battleship.Data.Action;
using System;

namespace Battleship.GameLogic.Player
{
    public interface IRemotePlayerHandler
    {       
        void Init(params object[] args);
        void OnAction(Action<GameAction[]> callback);
		void Notify(GameAction[] action);
	}
}
