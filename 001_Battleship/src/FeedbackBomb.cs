/*
 * Builds the on-screen playback of a bomb on the opponent's grid. The constructor makes a queue
 * that drops a bomb at the centre of the attacked cells, then plays cell effects in randomised
 * order with 0.1 s steps, then removes hit points if any cell newly became HIT. Hit and energy
 * counts compare the opponent grid's current states with m_PreviousCellStates, so the grid must
 * already show the result. An energy-spend effect, a shot banner and a reaction at 0.85 s are
 * added alongside.
 */
using UnityEngine;
using Battleship.Audio;
using Battleship.Missions;
using Battleship.Ranks;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using Battleship.Data;
using Battleship.Feedback;
using Battleship.View;

namespace Battleship
{
    public class FeedbackBomb : FeedbackList
    {
        private Data.Game m_Game;
        private Data.Action.ActionBomb m_Action;
        private int m_PlayerEnergy;
        private int m_OpponentEnergy;
        private int m_Cost;

        class FeedbackBombDrop : FeedbackQueue
        {
            private Data.Game m_Game;
            private Data.Action.ActionBomb m_Action;

            public FeedbackBombDrop(Data.Game game, Data.Action.ActionBomb action)
            {
                m_Game = game;
                m_Action = action;
            }

            public override void OnStart()
            {
                UIGridView opponentGrid = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

                if (m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
                {
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringBomb, false);
                }

                // The bomb is placed at the average of the attacked cells' positions. Example:
                // cells at (0,0), (100,0), (0,100) and (100,100) give (50,50).
                int stamps = m_Action.m_AttackedCoords.Length;

                float x = 0f, y = 0f;

                for (int i = 0; i < stamps; ++i)
                {
                    Vector2 stampPos = opponentGrid.GetPositionForCoordinate(m_Action.m_AttackedCoords[i]);

                    x += stampPos.x;
                    y += stampPos.y;
                }

                // With no attacked coordinates both sums are 0 and stamps is 0, and float 0/0 is
                // NaN.
                float xMedium = x / stamps;
                float yMedium = y / stamps;

                Vector2 bombPos = new Vector2(xMedium, yMedium);

                GameObject bomb = Object.Instantiate(ResourceManager.LoadGridAnimPrefab("Bomb"), opponentGrid.m_TopLayer);
                bomb.transform.localPosition = (Vector3)bombPos;

                Animator anim = bomb.GetComponent<Animator>();
                FeedbackAnimator fa = anim.GetComponent<FeedbackAnimator>();
                // Reuses a FeedbackAnimator on the prefab if one exists; otherwise adds one set to
                // "BombAnimation".
                if (fa == null)
                {
                    fa = anim.gameObject.AddComponent<FeedbackAnimator>();
                    fa.SetAnimName("BombAnimation");
                    fa.SetReturnToPool(false, true);
                }

                Add(fa);

                base.OnStart();
            }
        }

        public FeedbackBomb(Data.Game game, Data.Action.ActionBomb action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
        {
            m_Game = game;
            m_Action = action;
            m_PlayerEnergy = playerEnergyBeforeAction;
            m_OpponentEnergy = opponentEnergyBeforeAction;
            m_Cost = actionCost;

            FeedbackQueue bombQueue = new FeedbackQueue();
            bombQueue.Add(new FeedbackBombDrop(game, m_Action));

            int[] indexes = Utils.RandomisedIndexArray(m_Action.m_AttackedCoords.Length);

            FeedbackList cellQueue = new FeedbackList();

            int newHitCount = 0;

            GamePlayer opponent = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Grid grid = opponent.grid;

            int opponentEnergyUpdated = m_OpponentEnergy;

            for (int i = 0; i < m_Action.m_AttackedCoords.Length; ++i)
            {
                //Gain energy for hits that don't count for this action
                if (grid[m_Action.m_AttackedCoords[i]].state == Cell.State.HIT && m_Action.m_PreviousCellStates[i] != Cell.State.HIT)
                {
                    ++opponentEnergyUpdated;
                    ++newHitCount;
                }

                FeedbackQueue cellReaction = new FeedbackQueue();

                // The cell shown at step i is indexes[i], so the 0.1 s steps walk the cells in
                // randomised order.
                int index = indexes[i];
                cellReaction.Add(new FeedbackWait(0.1f * i));

                cellReaction.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_AttackedCoords[index], m_Action.m_PreviousCellStates[index], opponentEnergyUpdated));
                cellQueue.Add(cellReaction);
            }

            // The cell list is queued after the drop, and the hit-point loss after the cells.
            bombQueue.Add(cellQueue);

            if (newHitCount > 0)
            {
                bombQueue.Add(new FeedbackLoseHitPoints(m_Game, opponent, newHitCount));
            }

            Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));
            Add(bombQueue);

            // Banner and reaction take a fixed 0.85 s value instead of one derived from the cell
            // count.
            Add(new FeedbackShotBanner(m_Game, newHitCount > 0, 0.85f));
            Add(new FeedbackReaction(m_Game, newHitCount > 0, 0.85f, 1f));
        }

        public override void OnStart()
        {
            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            base.OnStart();
        }
    }
}
