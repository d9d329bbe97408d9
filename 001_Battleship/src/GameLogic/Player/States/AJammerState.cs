/*
 * Fires the jammer as soon as the state is entered: Enter calls Accept, which executes the action
 * and exits on success. Update only reports m_Exit, so a failed execution keeps the state open
 * with accept still available.
 */
using UnityEngine;

using FENLEREN.Debugging;

using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States {
  public class AJammerState : PlayerState {
    private bool m_Exit;

    public AJammerState(Game game, GamePlayer player) : base(game, player) {
    }

    public override void Enter() {
      base.Enter();
      m_Exit = false;
      // m_Exit is reset before Accept, so a successful jammer leaves Update returning true.
      Accept();
    }

    public override bool Update() {
      return m_Exit;
    }

    public override void Accept() {
      Ability a = m_Player.FindAbility(ActionJammer.TYPE_ID);
      ActionJammer jammer = new ActionJammer(m_Player.playerId, a);
      if (m_Game.ExecuteAction(jammer) == EActionErrorCode.None) {
        Exit();
      }
    }

    public override bool IsAcceptAvailable() {
      return !m_Exit;
    }

    public override bool IsCancelAvailable() {
      return true;
    }

    public override void Cancel() {
      Exit();
    }

    public override void Exit() {
      m_Exit = true;
    }

    public override string GetInstructions() {
      return "Jammer: Will block all your opponent's abilities for one turn";
    }
  }
}
