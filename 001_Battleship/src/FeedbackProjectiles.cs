/*
 * Builds the feedback for a projectile action that strikes several cells of the opponent's grid.
 * The constructor prepares every step up front: it shuffles the target order and gives each shot a
 * staggered wait, a drop animation and a cell-attacked step carrying the opponent's running
 * energy; the reaction and banner are added to the last shot only. Energy spending, the shots, and
 * hit-point loss when any shot hit are added to this list in that order. OnStart posts the action
 * message to the human player before starting the list, and the nested drop class creates its
 * animation only when it starts.
 */
using UnityEngine;
using FENLEREN.Utils;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.View;

namespace Battleship
{
    // ==============================================================================================================================================================
    public class FeedbackProjectiles : FeedbackList
    {
        // Feedback to drop bombs for a "Throw Projectiles" action.
        private Game m_Game;
        private ActionProjectiles m_Action;
        private int m_PlayerEnergy;
        private int m_OpponentEnergy;
        private int m_Cost;

        // ==============================================================================================================================================================
        public FeedbackProjectiles(Game game, ActionProjectiles action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
        {
            m_Game = game;
            m_Action = action;
            m_PlayerEnergy = playerEnergyBeforeAction;
            m_OpponentEnergy = opponentEnergyBeforeAction;
            m_Cost = actionCost;

            // Shots play in random order; index maps each step back into the action's coordinate
            // and previous-state arrays.
            int[] randomisedIndices = Utils.RandomisedIndexArray(m_Action.m_TargetCoords.Length);
            FeedbackList feedbackList = new FeedbackList();
            int hitcount = 0;

            // Drop a projectile at each coordinate.
            GamePlayer opponent = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Grid grid = opponent.grid;

            // Running energy for the opponent starts at its value before the action and rises by
            // one per hit in shuffled order, so with 2 energy and hit, miss, hit the attack steps
            // get 3, 3 and 4.
            int energy = m_OpponentEnergy;

            for (int i = 0; i < randomisedIndices.Length; i++)
            {
                int index = randomisedIndices[i];

                // A cell whose current grid state is HIT counts as a hit; the state before the
                // shot is passed to the attack step separately.
                if (grid[m_Action.m_TargetCoords[index]].state == Cell.State.HIT)
                {
                    energy++;
                    hitcount++;
                }

                FeedbackQueue projectileQueue = new FeedbackQueue();
                // The wait is 0.15 s per shuffled position, so the fourth shot (i = 3) waits 0.45
                // s.
                projectileQueue.Add(new FeedbackWait(0.15f * i));

                // reaction on last shot
                if (i == randomisedIndices.Length - 1)
                {
                    // By the last shot hitcount holds the total, so the reaction and banner show
                    // whether any shot hit.
                    projectileQueue.Add(new FeedbackReaction(m_Game, hitcount > 0, 0.15f * i));
                    projectileQueue.Add(new FeedbackShotBanner(m_Game, hitcount > 0, 0.15f * i));
                }

                FeedbackQueue projectileAndAttack = new FeedbackQueue();
                // Within a shot, the drop animation is queued before the cell shows its attacked
                // state.
                projectileAndAttack.Add(new FeedbackProjectilesDrop(m_Game, m_Action, index));
                projectileAndAttack.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_TargetCoords[index], m_Action.m_PreviousCellStates[index], energy));

                projectileQueue.Add(projectileAndAttack);
                feedbackList.Add(projectileQueue);
            }

            Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));
            Add(feedbackList);
            if (hitcount > 0)
                Add(new FeedbackLoseHitPoints(m_Game, opponent, hitcount));
        }

        // ==============================================================================================================================================================
        public override void OnStart()
        {
            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            base.OnStart();
        }

        // ==============================================================================================================================================================
        private class FeedbackProjectilesDrop : FeedbackQueue
        {
            private Game m_Game;
            private ActionProjectiles m_Action;
            private Coord m_Coords;

            // ==============================================================================================================================================================
            public FeedbackProjectilesDrop(Game game, ActionProjectiles action, int index)
            {
                m_Game = game;
                m_Action = action;
                m_Coords = action.m_TargetCoords[index];
            }

            // ==============================================================================================================================================================
            public override void OnStart()
            {
                // The grid view is looked up when the shot starts, not in the constructor.
                UIGridView gridview = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

                // No firing sound is played for local multiplayer clients.
                if (m_Game.ClientType != EClientType.LocalMultiplayerClient)
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringProjectiles, false);

                // The animation prefab is placed on the grid view's top layer at the target cell.
                GameObject ability = GameObject.Instantiate(ResourceManager.LoadGridAnimPrefab("Projectiles"), gridview.m_TopLayer) as GameObject;
                ability.transform.localPosition = gridview.GetPositionForCoordinate(m_Coords);
                Animator anim = ability.GetComponent<Animator>();
                FeedbackAnimator feedback = anim.GetComponent<FeedbackAnimator>();

                if (feedback == null)
                {
                    feedback = anim.gameObject.AddComponent<FeedbackAnimator>();
                    feedback.SetAnimName("ProjectilesAnimation");

                    // We must destroy this object ourselves, because our animator holder object is part of our prefab.
                    feedback.SetReturnToPool(false);
                }
                // The animator becomes the queue's only item and base.OnStart starts it, so the
                // drop is finished once that item reports finished.
                Add(feedback);
                
                base.OnStart();
            }
        }
    }
}
