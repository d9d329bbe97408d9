/*
 * Builds the single-shot feedback in the constructor. Local multiplayer clients get a target
 * marker plus a sequence that waits three seconds before the cell-attacked step. Other clients get
 * the marker, the player panel, a delayed reaction and shot banner, and a sequence that waits 0.8
 * s and shows the attacked cell. That sequence also removes a hit point on a hit and may queue the
 * chain-shot lesson. OnStart pushes the action message to the human and, outside local
 * multiplayer, plays the firing sound.
 */
using Battleship.Audio;
using Battleship.Data.Action;
using Battleship.FTUE;


namespace Battleship
{
    public class FeedbackSingleShot : FeedbackList
    {
        private Data.Game m_Game;
        private ActionSingleShot m_Action;

        public FeedbackSingleShot(Data.Game game, ActionSingleShot action, int opponentEnergyBeforeAction)
        {
            m_Game = game;
            m_Action = action;
            Data.GamePlayer player = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Data.Grid grid = player.grid;
            int energy = opponentEnergyBeforeAction;
            bool local = game.GetLocalPlayer().playerId == action.playerId;

            if (game.ClientType == Data.EClientType.LocalMultiplayerClient)
            {
                FeedbackQueue queue = new FeedbackQueue();
                Add(new FeedbackPlaceTarget(game, action.playerId, action.m_TargetCoord, local));
                queue.Add(new FeedbackWait(3.0f));
                queue.Add(new FeedbackCellAttacked(game, action.playerId, action.m_TargetCoord, action.m_PreviousCellState, energy));
                Add(queue);
            }
            else
            {
                bool hit = false;
                // The grid already holds the shot's result, so a HIT state means this shot hit and
                // the opponent's displayed energy rises by one, for example from 4 to 5.
                Data.Cell.State attackState = grid[m_Action.m_TargetCoord].state;
                if (attackState == Data.Cell.State.HIT)
                {
                    hit = true;
                    energy++;
                }

                FeedbackQueue feedback = new FeedbackQueue();
                Add(new FeedbackPlaceTarget(game, action.playerId, action.m_TargetCoord, local));
                Add(new FeedbackActionPlayerPanel(game, action));
                Add(new FeedbackReaction(game, hit, 1.15f));
                Add(new FeedbackShotBanner(m_Game, hit, 1.15f));
                // The queue is added before it is filled. Steps appended afterwards still belong
                // to it, because the list holds the same queue object.
                Add(feedback);
                feedback.Add(new FeedbackWait(0.8f));
                feedback.Add(new FeedbackCellAttacked(game, action.playerId, action.m_TargetCoord, action.m_PreviousCellState, energy));
                if (hit)
                {
                    feedback.Add(new FeedbackLoseHitPoints(m_Game, player, 1));
                }

                // The chain-shot lesson is queued only when the human hits in the
                // Solo variation.
                if (m_Game.GetHumanPlayerId() == m_Action.playerId && game.GameModifiers.Variation == Data.EVariation.Solo && attackState == Data.Cell.State.HIT)
                {
                    feedback.Add(new FeedbackFTUELesson(EFTUEIds.ChainShot));
                }
            }
        }

        public override void OnStart()
        {
            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            if (m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
            {
                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringShot);
            }
            base.OnStart();
        }
    }
}
