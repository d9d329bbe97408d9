/*
 * Queues a feedback pulse on the state icon of the player who took a single-shot action, but only
 * when that player is human; for other players the queue stays empty.
 */
using UnityEngine;

namespace Battleship
{
    public class FeedbackActionPlayerPanel : FeedbackQueue
    {
        public FeedbackActionPlayerPanel(Data.Game game, Data.Action.ActionSingleShot action)
        {
            Data.GamePlayer player = game.GetPlayerById(action.playerId);

            if(player.logicType == Data.GamePlayer.ELogicType.Human)
            {
                UnityEngine.UI.Image stateIcon =  player.Logic.GetUIPlayerInterface().stateIcon;
                // Pulses over 0.35 s up to 1.5× scale and 0.35 s back, about 0.7 s in total.
                Add(new FeedbackPulseImage(stateIcon, 0.35f, 1.5f));
            }
        }
    }
}
