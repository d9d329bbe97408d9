/*
 * The AI fires the projectiles ability once. The first Update calls Accept, which builds an
 * ActionProjectiles from this player's ability, lets it generate its own targets from the game,
 * and passes it to the game to execute. Update returns true once Exit has run, either because the
 * game reported no error or because Cancel was called.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using Battleship.Data.Action;
using System;

namespace Battleship.GameLogic.Player.States
{
    public class AProjectilesState : PlayerState
    {
        bool m_Accepted;
        private bool m_Exit;

        public AProjectilesState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Exit = false;
            m_Accepted = false;
            Grid defGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
        }

        public override bool Update()
        {
            // m_Accepted limits each Enter to a single attempt. If the game rejects the action,
            // m_Exit stays false and Update keeps returning false until something calls Cancel.
            if (!m_Accepted)
            {
                Accept();
            }

            return m_Exit;
        }

        public override void Accept()
        {
            m_Accepted = true;

            Ability ability = m_Player.FindAbility(BS.Action.ActionProjectiles.TYPE_ID);

            BS.Action.ActionProjectiles doc = new BS.Action.ActionProjectiles(
                m_Player.playerId,
                ability
            );
            doc.GenerateProjectiles(m_Game);

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
                Exit();
        }

        public override bool IsAcceptAvailable()
        {
            return !m_Exit;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        public override void Cancel()
        {
            Exit();
        }

        public override void Exit()
        {
            m_Exit = true;
        }

        public override string GetInstructions()
        {
            return "Projectiles: 6 random cells will be attacked";
        }
    }
}
