/*
 * The AI fires one single shot per entry, at the cell its logic ranks as the target for
 * SingleShot. m_Thinking keeps Update to one attempt at a time, and Update returns true once the
 * game accepts a shot. Exit clears both flags so the next Enter starts fresh.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using Battleship.Data.Action;


namespace Battleship.GameLogic.Player.States
{
    public class ASingleShotState : PlayerState
    {
        private bool m_Thinking;
        private AIPlayerLogic m_Logic;
        private bool m_HasFired;

       

        public ASingleShotState(Game game, GamePlayer player) 
            : base(game, player)
        {
            m_Logic = player.Logic as AIPlayerLogic;
            m_Game  = game;
        }


        public override void Enter()
        {            
            base.Enter();
            M.Log("AI.SingleShotState", "Enter");
            m_Thinking  = false;
            m_HasFired  = false;            
        }

        public override bool Update()
        {            
            if (!m_HasFired)
            {
                // m_Thinking is cleared after a rejected shot, so the next Update retries. Update
                // keeps returning false until a shot is accepted.
                if (!m_Thinking)
                {
                    M.Log("AI.SingleShotState", "Update");
                    m_Thinking = true;
                    _FireAtProbableCell();
                }
            }
            return m_HasFired;
        }

        private void _FireAtProbableCell()
        {
            M.Log("AI.SingleShotState", "_FireAtProbableCell");
            // The target comes from the AI logic's GetTargetCell, and only its id is sent. A
            // single-shot action is built from the player id and the coordinate, with no ability.
            Coord cell = m_Logic.GetTargetCell( BS.GamePlayer.EState.SingleShot).id;
            M.Log("AI.SingleShotState", "got target to fire at: " +cell);

            ActionSingleShot doc = new ActionSingleShot(
                m_Player.playerId,
                cell);

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
            {
                M.Log("AI.SingleShotState", "AI firing at " + doc.ToString());
                // Setting m_HasFired stops any further shots, because Update only fires while it
                // is false.
                m_HasFired = true;
            }
            else
            {
                m_Thinking = false;
            }
           

        }

        public override void Exit()
        {
            M.Log("AI.SingleShotState", "Exit");
            m_Thinking = false;
            m_HasFired = false;
        }
    }
}
