/*
 * Builds the salvo feedback in the constructor. Energy spending comes first, then one delayed
 * sequence per target cell, then a hit-point loss if any cell was hit. Targets are visited in
 * random order, and each waits half a second longer than the one before. Each target drops a salvo
 * animation before its cell-attacked step, which shows the opponent's running energy. OnStart
 * pushes the action message to the human before starting the list.
 */
using Battleship.Audio;
using Battleship.View;
using UnityEngine;
using Battleship.UI;
using Battleship.Data;

namespace Battleship
{
    public class FeedbackSalvo : FeedbackList
    {
        private Data.Game m_Game;
        private Data.Action.ActionSalvo m_Action;
        private int m_PlayerEnergy;
        private int m_OpponentEnergy;
        private int m_Cost;
        
        public FeedbackSalvo(Data.Game game, Data.Action.ActionSalvo action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
        {
            m_Game = game;
            m_Action = action;
            m_PlayerEnergy = playerEnergyBeforeAction;
            m_OpponentEnergy = opponentEnergyBeforeAction;
            m_Cost = actionCost;

            int[] order = Utils.RandomisedIndexArray(m_Action.m_TargetCoords.Length);

            FeedbackList attachDelayList = new FeedbackList();

            int numHits = 0;
            Data.GamePlayer player = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Data.Grid grid = player.grid;
            int energy = m_OpponentEnergy;
            float delayPerAttack = 0.5f;
            for (int i = 0; i < order.Length; i++)
            {
                int index = order[i];

                // The grid already holds each cell's state after the attack, so every HIT adds one
                // to the energy shown for that cell and to numHits. For example, starting at 3
                // energy with hits on the first and third visited cells, the cells show 4, 4, then
                // 5.
                if (grid[m_Action.m_TargetCoords[index]].state == Data.Cell.State.HIT)
                {
                    energy++;
                    numHits++;
                }

                FeedbackQueue queue = new FeedbackQueue();
                queue.Add(new FeedbackWait(delayPerAttack * i));
                // Only the last entry gets the reaction and shot banner, and by then numHits has
                // counted every target. Their hit flag therefore covers the whole salvo, with an
                // extra delay of 0.15 * i on top of the 0.5 * i wait.
                if (i == order.Length - 1)
                {
                    queue.Add(new FeedbackReaction(m_Game, numHits > 0, 0.15f * i));
                    queue.Add(new FeedbackShotBanner(m_Game, numHits > 0, 0.15f * i));
                }

                FeedbackQueue subQueue = new FeedbackQueue();
                subQueue.Add(new FeedbackSalvoDrop(m_Game, m_Action, index));
                subQueue.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_TargetCoords[index], m_Action.m_PreviousCellStates[index], energy));
                queue.Add(subQueue);
                attachDelayList.Add(queue);
            }

            this.Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));
            this.Add(attachDelayList);
            // Hit points are removed once, for the total number of hits rather than per cell.
            if (numHits > 0)
            {
                this.Add(new FeedbackLoseHitPoints(m_Game, player, numHits));
            }
        }

        public override void OnStart()
        {
            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            base.OnStart();
        }

        /// <summary>
        /// Spawns the salvo animation on one target cell of the attacked grid and adds its
        /// FeedbackAnimator as this queue's step, so the queue waits on the animation. The firing
        /// sound is skipped for local multiplayer clients.
        /// </summary>
        private class FeedbackSalvoDrop : FeedbackQueue
        {
            private Data.Game m_Game;
            private Data.Action.ActionSalvo m_Action;
            private Coord m_Coords;

            public FeedbackSalvoDrop(Data.Game game, Data.Action.ActionSalvo action, int index)
            {
                m_Game = game;
                m_Action = action;
                m_Coords = action.m_TargetCoords[index];
            }

            public override void OnStart()
            {
                UIGridView gridView = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

                if (m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
                {
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringSalvo);
                }

                GameObject go = GameObject.Instantiate(ResourceManager.LoadGridAnimPrefab("Salvo"), gridView.m_TopLayer);
                go.transform.localPosition = gridView.GetPositionForCoordinate(m_Coords);

                Animator animator = go.GetComponent<Animator>();
                Feedback.FeedbackAnimator fanim = animator.GetComponent<Feedback.FeedbackAnimator>();
                // A FeedbackAnimator is added only when the prefab lacks one. It is then set to
                // play the salvo clip.
                if (fanim == null)
                {
                    fanim = animator.gameObject.AddComponent<Feedback.FeedbackAnimator>();
                    fanim.SetAnimName("SalvoAnimation");
                    fanim.SetReturnToPool(false, true);
                }
                Add(fanim);

                base.OnStart();
            }
        }
    }

}
