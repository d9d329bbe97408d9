/*
 * Rule that checks a game action and names its error code.
 */
using Battleship.Data;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Rules
{
    public interface IActionRule
    {
		bool Check(GameAction action, Game game, params object[] args);
		EActionErrorCode GetCode();
    }
}
