/*
 * Builds the on-screen playback of an archers attack on the opponent's grid. The constructor
 * visits the target cells in the order given by Utils.RandomisedIndexArray. It makes a queue that
 * plays one arrow drop on the centre coordinate and then a list of cell packages, each delayed by
 * 0.15 s per position, where the last package also carries the reaction and banner. Energy and hit
 * counts come from the opponent grid's current states, so the grid must already hold the result.
 * An energy-spend effect and, if any cell is HIT, a hit-point loss are added alongside.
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
    public class FeedbackArchers : FeedbackList
    {
        private Data.Game m_Game;
        private Data.Action.ActionArchers m_Action;
        private int m_PlayerEnergy;
        private int m_OpponentEnergy;
        private int m_Cost;

        public FeedbackArchers(Data.Game game, Data.Action.ActionArchers action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
        {
            m_Game = game;
            m_Action = action;
            m_PlayerEnergy = playerEnergyBeforeAction;
            m_OpponentEnergy = opponentEnergyBeforeAction;
            m_Cost = actionCost;
            // Cells are visited through this index array, so position i in the loop animates
            // target indexes[i].
            int[] indexes = Utils.RandomisedIndexArray(m_Action.m_TargetCoords.Length);

            FeedbackQueue archersShot = new FeedbackQueue();
            archersShot.Add(new FeedbackArchersDropOne(m_Game, m_Action));

            FeedbackList cellsQueue = new FeedbackList();

            int newHitCount = 0;

            GamePlayer opponent = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Grid grid = opponent.grid;

            int opponentEnergyUpdated = m_OpponentEnergy;

            for (int i = 0; i < indexes.Length; ++i)
            {
                int index = indexes[i];

                // Counts every target whose cell is HIT now. Unlike the airstrike and bomb, this
                // check does not consult m_PreviousCellStates.
                if (grid[m_Action.m_TargetCoords[index]].state == Cell.State.HIT)
                {
                    ++opponentEnergyUpdated;
                    ++newHitCount;
                }

                FeedbackQueue cellPackage = new FeedbackQueue();
                // The delay grows with loop position, not target index: the fourth cell played
                // waits 0.45 s.
                cellPackage.Add(new FeedbackWait(0.15f * i));
                // Only the last package gets the reaction and banner, at delay 0.15 × i. By then
                // newHitCount covers every target.
                if (i == indexes.Length - 1)
                {
                    cellPackage.Add(new FeedbackReaction(m_Game, newHitCount > 0, 0.15f * i, 1f));
                    cellPackage.Add(new FeedbackShotBanner(m_Game, newHitCount > 0, 0.15f * i));
                }

                cellPackage.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_TargetCoords[index], m_Action.m_PreviousCellStates[index], opponentEnergyUpdated));
                cellsQueue.Add(cellPackage);
            }

            Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));
            // The cell list goes after the drop animation inside archersShot, so the cells play
            // after the arrow.
            archersShot.Add(cellsQueue);
            Add(archersShot);

            if(newHitCount > 0)
            {
                // Added to the outer list, not to archersShot.
                Add(new FeedbackLoseHitPoints(m_Game, opponent, newHitCount));
            }
        }

        public override void OnStart()
        {
            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            base.OnStart();
        }

        /// <summary>
        /// Plays one arrow animation on the action's centre coordinate. It is built in OnStart
        /// because the grid view must exist.
        /// </summary>
        class FeedbackArchersDropOne : FeedbackQueue
        {
            private Data.Game m_Game;
            private Data.Action.ActionArchers m_Action;
            private Data.Coord m_Coords;

            public FeedbackArchersDropOne(Data.Game game, Data.Action.ActionArchers action)
            {
                m_Game = game;
                m_Action = action;
                m_Coords = action.m_CenterCoord;
            }

            public override void OnStart()
            {
                UIGridView opponentGrid = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

                if (m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
                {
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringArchers, false);
                }

                GameObject arrow = Object.Instantiate(ResourceManager.LoadGridAnimPrefab("Arrow"), opponentGrid.m_TopLayer);
                Vector3 firstArrowPos = (Vector3)opponentGrid.GetPositionForCoordinate(m_Coords);
                firstArrowPos += new Vector3(0,opponentGrid.cellSize/2);  //Because it's a long animation, needs to be half a cell farther up
                arrow.transform.localPosition = firstArrowPos;

                // Fixed uniform scale of 53.3 on the instantiated arrow.
                arrow.transform.localScale = new Vector3(53.3f, 53.3f, 53.3f);
                Animator anim = arrow.GetComponent<Animator>();
                FeedbackAnimator fa = anim.GetComponent<FeedbackAnimator>();
                // Reuses a FeedbackAnimator already on the prefab; otherwise adds one and sets its
                // animation name and pool flags.
                if(fa == null)
                {
                    fa = anim.gameObject.AddComponent<FeedbackAnimator>();
                    fa.SetAnimName("ArrowAnimation");
                    fa.SetReturnToPool(false, true);
                }

                // The animator is queued as this drop's only member before base.OnStart runs.
                Add(fa);

                base.OnStart();
            }
        }

        /// <summary>
        /// Variant that drops an arrow on one target coordinate, chosen by index. It plays the
        /// projectile sound, with no half-cell shift and no scale change.
        /// </summary>
        class FeedbackArchersDrop : FeedbackQueue
        {
            private Data.Game m_Game;
            private Data.Action.ActionArchers m_Action;
            private Data.Coord m_Coords;
            public FeedbackArchersDrop(Data.Game game, Data.Action.ActionArchers action, int index)
            {
                m_Game = game;
                m_Action = action;
                m_Coords = action.m_TargetCoords[index];
            }

            public override void OnStart()
            {
                UIGridView opponentGrid = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

                if(m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
                {
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringProjectiles, false);
                }

                GameObject arrow = Object.Instantiate(ResourceManager.LoadGridAnimPrefab("Arrow"), opponentGrid.m_TopLayer);
                arrow.transform.localPosition = (Vector3)opponentGrid.GetPositionForCoordinate(m_Coords);

                Animator anim = arrow.GetComponent<Animator>();
                FeedbackAnimator fa = anim.GetComponent<FeedbackAnimator>();
                if (fa == null)
                {
                    fa = anim.gameObject.AddComponent<FeedbackAnimator>();
                    fa.SetAnimName("ArrowAnimation");
                    fa.SetReturnToPool(false, true);
                }

                Add(fa);

                base.OnStart();
            }
        }
    }
}
