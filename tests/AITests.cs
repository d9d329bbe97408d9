// The AI: its reasoning and its states (radar and corvus among them) on a
// solo game built as the menus build it (SoloGame in GameplayTests.cs).
using System;
using System.Linq;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameLogic.Player;
using Battleship.GameLogic.Player.States;
using Xunit;

[Collection("Engine")]
public class AITests : EngineTest
{
    readonly Game m_Game;
    readonly GamePlayer m_Human, m_AI;
    readonly AIPlayerLogic m_Logic;

    public AITests()
    {
        SoloGame.Setup();
        m_Game = SoloGame.Build();
        m_Human = SoloGame.Deploy(m_Game);
        m_AI = m_Game.players[1];
        m_Logic = (AIPlayerLogic)m_AI.Logic;
        m_Game.currentPlayerTurn = m_AI.playerId;
    }

    public override void Dispose() { SoloGame.Dispose(); base.Dispose(); }

    [Fact]
    public void AIHuntsACheckerboardCellThenTargetsANeighbourOfAHit()
    {
        // AIPlayerLogic._WaitAndAct deliberates, then ASingleShotState asks for its target.
        Assert.Equal(GamePlayer.EState.SingleShot, m_Logic.reasoning.DeliberateAction());
        for (int i = 0; i < 10; i++)
        {
            Cell hunt = m_Logic.GetTargetCell(GamePlayer.EState.SingleShot);
            Assert.Same(m_Human.grid[hunt.id], hunt);
            Assert.Equal(Cell.State.UNATTACKED, hunt.state);
            Assert.Equal(0, (hunt.id.row + hunt.id.col) % 2);
        }

        Cell hit = m_Human.grid[SoloGame.Cells(m_Human.fleet[4])[2]];
        hit.Attack();
        m_Logic.reasoning.DeliberateAction();
        for (int i = 0; i < 10; i++)
        {
            Cell target = m_Logic.GetTargetCell(GamePlayer.EState.SingleShot);
            Assert.Equal(1, Math.Abs(target.id.row - hit.id.row) + Math.Abs(target.id.col - hit.id.col));
            Assert.True(target.IsAttackable());
        }
    }

    [Fact]
    public void AIRadarAgainstAHumanRevealsOneIntactCompartment()
    {
        Ability radar = SoloGame.Give(m_AI, "RD", 3, 1);
        m_AI.Energy = 5;
        var state = new ARadarState(m_Game, m_AI);
        state.Enter();
        Assert.True(state.Update());
        Assert.Equal(2, m_AI.Energy);
        ShipCompartment[] radared = m_Human.fleet.SelectMany(s => s.compartmentList).Where(c => c.state == ShipCompartment.State.RADAR).ToArray();
        Assert.Single(radared);
        Assert.Equal(Cell.State.UNATTACKED, m_Human.grid[radared[0].GetGridCoord()].state);

        // On Normal, an AI that already knows a hit cell leaves the radar state without using it.
        SoloGame.Give(m_AI, "RD", 3, 1);    // a second radar, so this turn's limit allows one more
        m_Human.grid[SoloGame.Cells(m_Human.fleet[4])[2]].Attack();
        m_Logic.reasoning.DeliberateAction();
        m_AI.Energy = 5;
        state.Enter();
        Assert.True(state.Update());
        Assert.Equal(5, m_AI.Energy);
    }

    [Fact]
    public async System.Threading.Tasks.Task AISalvoWithFewerShootableCellsThanItsAccuracyLeavesTheState()
    {
        SoloGame.Give(m_AI, "SV", 3, 4);
        m_AI.Energy = 5;
        foreach (Cell cell in m_Human.grid.cellList.Skip(3)) cell.Attack();
        var state = new ASalvoState(m_Game, m_AI);
        state.Enter();
        var update = System.Threading.Tasks.Task.Run(() => state.Update());
        Assert.Same(update, await System.Threading.Tasks.Task.WhenAny(update, System.Threading.Tasks.Task.Delay(5000)));
        Assert.True(await update);
        Assert.Equal(5, m_AI.Energy);
    }

    [Fact]
    public void AICorvusAttacksOneCellNextToEachHitCell()
    {
        // ITA's corvus (accuracy 2); one hit on each of the two longest ships, so no ship can sink.
        Cell[] hits = { m_Human.grid[SoloGame.Cells(m_Human.fleet[4])[2]], m_Human.grid[SoloGame.Cells(m_Human.fleet[3])[1]] };
        foreach (Cell hit in hits) hit.Attack();
        m_AI.Energy = 4;
        var state = new ACorvusState(m_Game, m_AI);
        state.Enter();
        Assert.True(state.Update());
        Assert.Equal(0, m_AI.Energy);
        Cell[] attacked = m_Human.grid.cellList.Where(c => c.state != Cell.State.UNATTACKED && !hits.Contains(c)).ToArray();
        Assert.Equal(2, attacked.Length);
        Assert.All(attacked, c => Assert.Contains(hits, h => Math.Abs(h.id.row - c.id.row) <= 1 && Math.Abs(h.id.col - c.id.col) <= 1));
    }

    [Fact]
    public void AIWithNoUsableActionPassesAndEndsItsTurn()
    {
        // A missed shot already this turn and no energy: _WaitAndAct has nothing to do and passes.
        Coord water = m_Human.grid.cellList.First(c => c.ship == null).id;
        var shot = new ActionSingleShot(m_AI.playerId, water);
        ActionUtils.AttackCell(m_Game, shot, m_AI.playerId, water, true, GamePlayer.EState.SingleShot);
        m_Game.RegisterAction(shot);
        m_AI.Energy = 0;

        bool ended = false;
        for (int frame = 0; frame < 600 && !ended; frame++)
        {
            ended = m_Logic.Update();
            UnityEngine.EngineLoop.Step();
        }
        Assert.True(ended);
    }
}
