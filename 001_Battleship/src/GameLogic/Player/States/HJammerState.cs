/*
 * Confirms the Jammer ability, which needs no target. Accept builds the action from the player's
 * ability and runs it through the game. Update only reports whether Exit has run, which happens
 * when Accept succeeds or on Cancel.
 */
using Battleship.Data;
using Battleship.Data.Action;
using UnityEngine;

namespace Battleship.GameLogic.Player.States
{
    public class HJammerState : PlayerState
    {
        private bool m_Exit;

        public HJammerState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Exit = false;
        }

        public override bool Update()
        {
            // No input is read; the state ends only once m_Exit is set.
            return m_Exit;
        }

        public override void Accept()
        {
            Ability ability = m_Player.FindAbility(ActionJammer.TYPE_ID);

            var action = new ActionJammer(m_Player.playerId, ability);
            EActionErrorCode result = m_Game.ExecuteAction(action, true);
            // A result of None means the action was accepted. Only then is the use logged and the
            // state left; otherwise the state stays open so the player can retry or cancel.
            if (result == EActionErrorCode.None)
            {
                FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Jammer")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        public override bool IsAcceptAvailable()
        {
            // Accept stays available until the state exits, so a failed action can be retried.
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
            return "Jammer: Will block all your opponent's abilities for one turn";
        }
    }
}
