/*
 * Builds the on-screen playback of an airstrike against the opponent's grid. The constructor
 * assembles the whole tree at once: an energy-spend effect, a plane shadow flying along the struck
 * line, and a queue that waits one second and then plays staggered per-cell hit effects with a
 * reaction and banner, ending with a hit-point loss if any cell newly became HIT. Energy and hit
 * counts compare the opponent grid's current states with the action's recorded previous states, so
 * the grid must already show the strike's result when this is constructed. OnStart adds sound and
 * a message before the children run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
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
    public class FeedbackAirstrike : FeedbackList 
    {
        private Data.Game m_Game;
        private Data.Action.ActionAirStrike m_Action;
        private int m_PlayerEnergy;
        private int m_OpponentEnergy;
        private int m_Cost;

        /// <summary>
        /// Draws the plane flying over the attacked cells. It works out the path only in OnStart,
        /// when the grid view exists.
        /// </summary>
        private class FeedbackPlaneShadow : FeedbackList
        {
            private Data.Game m_Game;
            private Data.Action.ActionAirStrike m_Action;

            public FeedbackPlaneShadow(Data.Game game, Data.Action.ActionAirStrike action)
            {
                m_Game = game;
                m_Action = action;
            }

            public override void OnStart()
            {
                GameObject prefab = ResourceManager.LoadGridAnimPrefab("Airstrike");
                UIGridView opponentGrid = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

                prefab = UnityEngine.Object.Instantiate(prefab, opponentGrid.m_TopLayer);
                Vector2 offset;
                Vector2 from;
                Vector2 target;
                // Uses the first and last attacked coordinates as the endpoints, so the plane path
                // assumes the coordinates lie on one row or one column.
                Vector2 lastPos = opponentGrid.GetPositionForCoordinate(m_Action.m_AttackedCoords[m_Action.m_AttackedCoords.Length - 1]);
                Vector2 firstPos = opponentGrid.GetPositionForCoordinate(m_Action.m_AttackedCoords[0]);
                float offsetValue;

                // A nonzero x difference means the strike runs along a row. Example: first cell at
                // x=0 and last at x=200 gives offsetValue 50 and offset (50,0), so the plane
                // starts from x=-50.
                if((lastPos - firstPos).x != 0)
                {
                    offsetValue = Math.Abs(lastPos.x - firstPos.x)*1f/4; //margin offset (with 3 cells this distance is used for disappearing animation
                    offset = new Vector2(offsetValue, 0);
                }
                else
                {
                    offsetValue = Math.Abs(lastPos.y - firstPos.y) * 1f / 4;
                    // For a column the offset is negative in y, so subtracting it below places the
                    // start above the first cell, by a quarter of the column's span.
                    offset = new Vector2(0, -offsetValue);
                }
                from = opponentGrid.GetPositionForCoordinate(m_Action.m_AttackedCoords[0]) - offset;
                target = opponentGrid.GetPositionForCoordinate(m_Action.m_AttackedCoords[m_Action.m_AttackedCoords.Length - 1]);

                // Added before base.OnStart, so the flight is already a member when the base start
                // runs.
                Add(new FeedbackPlaneFlying(prefab, from, target, offset));

                base.OnStart();
            }
        }

        /// <summary>
        /// Tweens a plane sprite in three legs: fade in while sliding to the start point, cross to
        /// the target, then fade out past it and destroy itself.
        /// </summary>
        private class FeedbackPlaneFlying : IFeedback
        {
            private GameObject m_Object;
            private Vector2 m_From;
            private Vector2 m_Target;
            private Vector2 m_Offset;
            private bool m_Finished;
            private float m_MidAnimTime;
            private float m_FringesAnimTime;
            /// <summary>
            /// With 2.5 the middle leg lasts 1.25 s and each edge leg 0.3125 s, so one flight takes
            /// 1.875 s in total.
            /// </summary>
            private float m_AnimTotalSize = 2.5f;
            private float m_PlaneMaxAlpha = 0.7f;

            public FeedbackPlaneFlying(GameObject obj, Vector2 from, Vector2 target, Vector2 offset)
            {
                m_Object = obj;
                m_From = from;
                m_Target = target;
                m_Offset = offset;
                m_Finished = false;

                m_MidAnimTime = m_AnimTotalSize / 2; //center of the target
                m_FringesAnimTime = m_AnimTotalSize / 8; //fast animation (enter and exit)
            }

            public bool IsFinished()
            {
                return m_Finished;
            }

            public void OnEnd()
            {

            }

            public void OnStart()
            {
                Image imgAux = m_Object.GetComponentInChildren<Image>();
                Color aux = imgAux.color;
                // Alpha is zeroed before the first tween, so the sprite does not show at full
                // opacity for a frame.
                aux.a = 0f;
                imgAux.color = aux;

                _SetPlaneRotation();
                m_Object.transform.localScale = m_Object.transform.localScale * 3;
                _FirstAnim();
            }

            private void _SetPlaneRotation()
            {
                // A horizontal path turns the sprite -90° about z. Any path with no x change uses
                // 180°.
                if((m_Target - m_From).x != 0) //move to right
                {
                    m_Object.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                }
                else
                {
                    m_Object.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                }
            }

            private void _FirstAnim()
            {
                Image img = m_Object.GetComponentInChildren<Image>();
                Color col = img.color;

                // Starts one more offset behind m_From, so the fade-in leg covers the margin
                // before the first cell.
                m_Object.transform.localPosition = m_From - m_Offset;
                LeanTween.moveLocal(m_Object, m_From, m_FringesAnimTime).setOnComplete(_SecondAnim);
                LeanTween.value(m_Object, 0, m_PlaneMaxAlpha, m_FringesAnimTime).setOnUpdate(
                    (float dt) =>
                    {
                        // The tweened value is written straight into alpha, rising from 0 to 0.7.
                        col.a = dt;
                        img.color = col;
                    }
                );
            }

            private void _SecondAnim()
            {
                LeanTween.moveLocal(m_Object, m_Target, m_MidAnimTime).setOnComplete(_ThirdAnim);
            }

            private void _ThirdAnim()
            {

                Image img = m_Object.GetComponentInChildren<Image>();
                Color col = img.color;

                // Ends one offset past the last cell, matching the entry margin, while alpha falls
                // from 0.7 to 0.
                LeanTween.moveLocal(m_Object, m_Target + m_Offset, m_FringesAnimTime).setOnComplete(_EndAnim);
                LeanTween.value(m_Object, m_PlaneMaxAlpha, 0, m_FringesAnimTime).setOnUpdate(
                    (float dt) =>
                    {
                        col.a = dt;
                        img.color = col;
                    }
                );
            }

            public void OnUpdate()
            {
                
            }

            private void _EndAnim()
            {
                // IsFinished turns true only here, after the last leg completes; the sprite is
                // then destroyed.
                m_Finished = true;
                UnityEngine.Object.Destroy(m_Object);
            }
        }

        public FeedbackAirstrike(Data.Game game, Data.Action.ActionAirStrike action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
        {
            m_Game = game;
            m_Action = action;
            m_PlayerEnergy = playerEnergyBeforeAction;
            m_OpponentEnergy = opponentEnergyBeforeAction;
            m_Cost = actionCost;

            // Collects the per-cell packages plus the reaction and banner; it is played only after
            // the one-second wait in delayedReaction.
            FeedbackList reactionQueue = new FeedbackList();

            int newHitCount = 0;

            GamePlayer opponent = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Grid grid = opponent.grid;

            // Running energy, raised by one per newly hit cell, so each cell effect shows the
            // energy after its own hit. Example: states after the strike HIT, MISS, HIT with none
            // hit before give E+1, E+1, E+2.
            int opponentEnergyUpdated = m_OpponentEnergy;

            for (int i = 0; i < m_Action.m_AttackedCoords.Length; ++i)
            {
                //Gain energy for hits that don't count for this action
                if (grid[m_Action.m_AttackedCoords[i]].state == Cell.State.HIT && m_Action.m_PreviousCellStates[i] != Cell.State.HIT)
                {
                    ++opponentEnergyUpdated;
                    ++newHitCount;
                }

                FeedbackQueue cellAttackedPackage = new FeedbackQueue();
                // Cell i waits 0.1 s × i, so with three cells the hits start at 0, 0.1 and 0.2 s.
                cellAttackedPackage.Add(new FeedbackWait(0.1f * i)); //Airstrike added delay to hitting cells, to match the "explosions from the air" intro anim

                cellAttackedPackage.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_AttackedCoords[i], m_Action.m_PreviousCellStates[i], opponentEnergyUpdated));

                // Fires at index floor(length × 0.8): for 3 cells that is floor(2.4) = 2, the last
                // one, with delay 0.15 × 2 + 0.15 = 0.45 s. newHitCount at that point covers only
                // cells 0 through i.
                if (i == Mathf.FloorToInt(m_Action.m_AttackedCoords.Length * 0.8f))
                {
                    reactionQueue.Add(new FeedbackReaction(m_Game, newHitCount > 0, 0.15f * i + 0.15f, 1f));
                    reactionQueue.Add(new FeedbackShotBanner(m_Game, newHitCount > 0, 0.15f * i + 0.15f));
                }
                reactionQueue.Add(cellAttackedPackage);
            }

            Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));
            Add(new FeedbackPlaneShadow(m_Game, m_Action));

            FeedbackQueue delayedReaction = new FeedbackQueue();
            delayedReaction.Add(new FeedbackWait(1.0f));
            delayedReaction.Add(reactionQueue);

            if(newHitCount > 0)
            {
                // Hit points are removed only after every queued cell effect, and only when at
                // least one cell became newly HIT.
                delayedReaction.Add(new FeedbackLoseHitPoints(m_Game, opponent, newHitCount));
            }


            Add(delayedReaction);
        }

        public override void OnStart()
        {
            // The firing sound is skipped for local multiplayer clients.
            if(m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
            {
                Audio.AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringAirstrike, false);
            }

            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            base.OnStart();
        }
    }
}
