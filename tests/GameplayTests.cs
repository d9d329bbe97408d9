// The jobs "data", "solo game" and "rules": the game's own DataStore, Game, GridLogic and
// action rules on the engine stand-in. Shared setup for GameplayTests and AITests is SoloGame below.
using System;
using System.Linq;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Descriptor;
using Battleship.Data.Logic;
using Battleship.GameLogic.Rules;
using Battleship.UI.MenuSystem;
using Battleship.View;
using UnityEngine;
using Xunit;

/// <summary>A solo game built and deployed as HeadToHeadMenu and FleetDeploymentMenu do it.</summary>
static class SoloGame
{
    /// <summary>The scene's MenuManager and the profile, on the fresh engine that EngineTest gives.</summary>
    public static void Setup()
    {
        // Clears feedback left over from an earlier test; Dispose clears it again at the end, so
        // both ends of a test start empty.
        Battleship.FeedbackController.Instance.Reset();
        // The scene's MenuManager (its menus are prefabs, so its Awake logs their absence);
        // MatchTimer reads MenuManager.Instance.
        new GameObject("MenuManager").AddComponent<MenuManager>();
        // The profile the human player takes, loaded as AppController.Awake does after the scene's
        // GameSparksService (not wired here, so Awake itself stops there).
        Battleship.Missions.MissionSystem.Instance.Init(3);
        // Runs on the fresh persistentDataPath that EngineTest's constructor set, because a base
        // constructor finishes before the derived test constructor calls Setup.
        Battleship.AppController.LoadUser();
    }

    /// <summary>Leaves no queued feedback (PlayerState.Enter queues some) for later tests.</summary>
    public static void Dispose()
    {
        Battleship.FeedbackController.Instance.Reset();
    }

    /// <summary>HeadToHeadMenu.OnReadyClicked for Solo with the local seat 0.</summary>
    public static Game Build()
    {
        // Tests set currentPlayerTurn themselves after building, so none of them relies on which
        // seat this makes go first.
        var modifiers = new GameModifiers
        {
            ChainedShotsEnabled = true, ShowNearMisses = false, GridSize = 10, DynamicAbilityCosts = false,
            GameMode = EGameMode.Commanders, Variation = EVariation.Solo, firstPlayerIdx = 0, AIDiff = 1,
        };
        // Seat 0 is the human and seat 1 the AI, and every test reads players[0] and players[1]
        // that way. The AI's ITA fleet is already placed once Game is built, while the human's ENG
        // fleet is left empty for Deploy.
        var game = new Game(new[] { EPlayerType.Human, EPlayerType.AI }, modifiers, "Montevideo", "ENG", "ITA", null);
        game.UIGameView = new UIGameView(game, EClientType.Standalone);
        game.ClientType = EClientType.Standalone;
        return game;
    }

    /// <summary>FleetDeploymentMenu: PerformAutoDeploy, PerformAutoRearrange, RandomPlaceShip for one ship,
    /// then _SetPlayerFleet on ready.</summary>
    public static GamePlayer Deploy(Game game)
    {
        GamePlayer human = game.GetHumanPlayer();
        ShipDesc[] descs = DataStore.LoadFleetDesc(human.fleetDescId).allShips;
        // Makes one ship per descriptor, using its index in allShips as the fleet index.
        Ship[] placed = descs.Select((d, i) => ShipDesc.CreateShipInstance(i, d)).ToArray();
        GridLogic.RandomPlaceShips(human.grid, placed, false);
        // Each copy keeps the first pass's location and rotation, and the second placement pass
        // runs over these copies.
        placed = placed.Select(p => Copy(p, p.location, p.rotation)).ToArray();
        GridLogic.RandomPlaceShips(human.grid, placed, false);
        Ship moved = Copy(placed[0], placed[0].location, placed[0].rotation);
        // Only the copy of ship 0 gets a new place. The old ship 0 is still in placed during the
        // call and is swapped out afterwards.
        GridLogic.FindRandomLocationForShips(human.grid, placed, new[] { moved });
        placed[0] = moved;
        // The fleet is yet another set of copies. So the ships attached below are new instances at
        // the final locations, not the ones the placement calls handled.
        human.fleet = placed.Select(p => Copy(p, p.location, p.rotation)).ToArray();
        // Runs after the fleet is set. The deployment test then expects FindAbility("AS") to find
        // an ability on the player.
        human.LoadAbilities();
        foreach (Ship ship in human.fleet)
        {
            ship.Resolve(human);
            // Each ship must attach with NONE, so a bad layout fails the setup itself instead of
            // some later assertion.
            Assert.Equal((int)GridLogic.ErrorCode.NONE, GridLogic.AttachShip(human.grid, ship));
        }
        // The logic starts last, once the fleet and the grid are complete.
        human.Logic.Init(game, human);
        return human;
    }

    /// <summary>UIPlayerShipView.CreateTempShip: the ship of a view at a location.</summary>
    public static Ship Copy(Ship ship, Coord location, Coord.Rotation rotation)
    {
        // Only the fleet index, descriptor, location and rotation carry over. Abilities appended
        // by Give are not copied.
        Ship copy = ShipDesc.CreateShipInstance(ship.fleetIndex, ship.descriptor);
        copy.location = location;
        copy.rotation = rotation;
        return copy;
    }

    /// <summary>An ability the shipped fleets lack, added to a player's first ship.</summary>
    public static Ability Give(GamePlayer player, string id, int cost, int accuracy)
    {
        // The caller sets cost and accuracy. For example, Give(ai, "RD", 3, 1) with Energy 5
        // leaves 2 after one use, as the radar AI test checks.
        Ability ability = AbilityDesc.CreateAbilityInstance(new AbilityDesc { id = id, name = id, cost = cost, accuracy = accuracy, area = new[] { 1, 1 } });
        // Builds a new array with the ability appended to fleet[0]. Giving the same id twice adds
        // a second instance, which the radar AI test relies on.
        player.fleet[0].abilities = player.fleet[0].abilities.Concat(new[] { ability }).ToArray();
        return ability;
    }

    /// <summary>
    /// Returns grid coordinates in compartment order, so Cells(ship)[2] is the ship's third
    /// compartment.
    /// </summary>
    public static Coord[] Cells(Ship ship) => ship.compartmentList.Select(c => c.GetGridCoord()).ToArray();
}

[Collection("Engine")]
public class GameplayTests : EngineTest
{
    public GameplayTests() { SoloGame.Setup(); }
    /// <summary>
    /// SoloGame cleans up first, then the base resets the engine, server and store and deletes the
    /// device folder.
    /// </summary>
    public override void Dispose() { SoloGame.Dispose(); base.Dispose(); }

    [Fact]
    public void EveryArenaAndFleetLoadsAndAClassicFleetIsTheClassicFleetRenamed()
    {
        // MontevideoClassic is added to the listed arenas, and its asset id is checked below.
        foreach (string id in DataStore.ListPossibleArenas().Concat(new[] { "MontevideoClassic" }))
        {
            ArenaDesc arena = DataStore.LoadArenaDesc(id);
            Assert.Equal(id, arena.id);
            // 100 cells means a 10 by 10 grid for every arena.
            Assert.Equal(100, ArenaDesc.CreateGridInstance(arena).cellList.Length);
        }
        Assert.Equal("Montevideo", DataStore.LoadArenaDesc("MontevideoClassic").assetId);

        foreach (string id in DataStore.ListPossibleCommanders())
        {
            FleetDesc fleet = DataStore.LoadFleetDesc(id);
            Assert.Equal(id, fleet.commanderId);
            // Each fleet needs at least five ships, and every ship needs compartments and
            // abilities. The id is passed as the message so a failure names the fleet.
            Assert.True(fleet.ships.Length >= 5 && fleet.allShips.All(s => s.compartments.Length > 0 && s.abilities.Length > 0), id);
        }

        ShipDesc[] classic = DataStore.LoadFleetDesc("CLA").allShips;
        FleetDesc renamed = DataStore.LoadFleetDesc("VIK_CLA");
        Assert.Equal("VIK", renamed.commanderId);
        // A renamed id is the fleet id plus the 1-based slot, so slot 0 becomes VIK_CLA1.
        // Compartment counts must match the classic fleet in the same order.
        Assert.Equal(classic.Select(s => "VIK_CLA" + (s.slot + 1)), renamed.allShips.Select(s => s.id));
        Assert.Equal(classic.Select(s => s.compartments.Length), renamed.allShips.Select(s => s.compartments.Length));
    }

    [Fact]
    public void SoloGamePlacesTheAIFleetAndDeploysTheHumanFleetRefusingBadPlacements()
    {
        Game game = SoloGame.Build();
        GamePlayer human = game.players[0], ai = game.players[1];
        Assert.Equal(GamePlayer.ELogicType.Human, human.logicType);
        Assert.Equal(GamePlayer.ELogicType.AI, ai.logicType);
        Assert.Equal(DataStore.LoadFleetDesc("ITA").allShips.Select(s => s.id), ai.fleet.Select(s => s.id));
        // Every AI compartment lies on the grid, on a cell that holds that ship and no other.
        Coord[] aiCells = ai.fleet.SelectMany(SoloGame.Cells).ToArray();
        // Finding no duplicate coordinate among all compartments means no two AI ships overlap.
        Assert.Equal(aiCells.Length, aiCells.Distinct().Count());
        Assert.All(ai.fleet, s => Assert.All(SoloGame.Cells(s), c => Assert.Same(s, ai.grid[c].ship)));

        SoloGame.Deploy(game);
        // Counts cells, not ships: each compartment of the deployed fleet must sit on a cell of
        // its own.
        Assert.Equal(17, human.grid.cellList.Count(c => c.ship != null));
        Assert.NotNull(human.FindAbility("AS"));

        // FleetDeploymentMenu.HighlightErrors and _SetPlayerFleet on a ship the player moved: onto
        // the other ship of its size, or across the grid's edge.
        Ship moved = human.fleet[1], other = human.fleet[2];
        // The moved ship is copied onto the place and rotation of the other ship of its size,
        // which is still attached.
        Ship onOther = SoloGame.Copy(moved, other.location, other.rotation);
        Assert.Equal((int)GridLogic.ErrorCode.ATTACH_NON_EMPTY_CELL, GridLogic.ShipPositionValid(human.grid, onOther, human.fleet));
        Assert.Equal((int)GridLogic.ErrorCode.ATTACH_NON_EMPTY_CELL, GridLogic.AttachShip(human.grid, onOther));
        // fleet[4] is anchored at the far corner (9, 9), where ShipPositionValid reports it out of
        // bounds.
        Ship offGrid = SoloGame.Copy(human.fleet[4], new Coord(9, 9), Coord.Rotation.R0);
        Assert.Equal((int)GridLogic.ErrorCode.ATTACH_OUT_OF_BOUNDS, GridLogic.ShipPositionValid(human.grid, offGrid, human.fleet));
        // For AttachShip only a refusal is checked, not which error code it gives.
        Assert.NotEqual((int)GridLogic.ErrorCode.NONE, GridLogic.AttachShip(human.grid, offGrid));
        // The refused attachments leave every deployed ship on its own cells.
        Assert.All(human.fleet, s => Assert.All(SoloGame.Cells(s), c => Assert.Same(s, human.grid[c].ship)));
    }

    [Fact]
    public void ShotRulesAllowOneShotAndAnotherOnlyAfterAHit()
    {
        Game game = SoloGame.Build();
        GamePlayer human = SoloGame.Deploy(game), ai = game.players[1];
        game.currentPlayerTurn = human.playerId;
        Coord water = ai.grid.cellList.First(c => c.ship == null).id;
        Coord ship = SoloGame.Cells(ai.fleet[4])[0];

        Assert.Equal(EActionErrorCode.MustBePlayersTurnRule, new ActionSingleShot(ai.playerId, water).CanDo(game));
        Assert.Equal(EActionErrorCode.None, new ActionSingleShot(human.playerId, water).CanDo(game));
        _Shoot(game, human, water);
        // After a miss, the same cell is refused, and a second shot this turn is refused because
        // the first one did not hit.
        Assert.Equal(EActionErrorCode.CellMustBeUnattackedOrMineRule, new ActionSingleShot(human.playerId, water).CanDo(game));
        Assert.Equal(EActionErrorCode.LimitedShotsPerTurnOrPreviousWasHitRule, new ActionSingleShot(human.playerId, ship).CanDo(game));

        // Two EndTurn calls pass the AI's turn and hand play back to the human.
        game.EndTurn(); game.EndTurn(); // Game's own turn switch: ActionEndTurn's StartTurn needs GameplayMenu's UI
        _Shoot(game, human, ship);
        Assert.Equal(Cell.State.HIT, ai.grid[ship].state);
        // After the hit, a second shot this turn at the next compartment of the same ship is
        // allowed.
        Assert.Equal(EActionErrorCode.None, new ActionSingleShot(human.playerId, SoloGame.Cells(ai.fleet[4])[1]).CanDo(game));
    }

    [Fact]
    public void AnInstantRefreshPaintsAShotCellInItsStyleColour()
    {
        // UIGridView lays its cells out with Refresh(true), as GameLogic's UpdateViews refreshes them.
        Game game = SoloGame.Build();
        GamePlayer human = SoloGame.Deploy(game), ai = game.players[1];
        game.currentPlayerTurn = human.playerId;
        Coord water = ai.grid.cellList.First(c => c.ship == null).id;
        _Shoot(game, human, water);
        var style = ScriptableObject.CreateInstance<Battleship.Style.GridStyle>();
        // A distinctive miss colour, so the assertion can only pass if Refresh painted this cell
        // from the style.
        style.m_MissColour = new Color32(40, 60, 200, 255);
        var cell = new GameObject("cell").AddComponent<UICellView>();
        var image = cell.gameObject.AddComponent<UnityEngine.UI.Image>();
        // Puts the image into the view's m_CellImage field, the image that Refresh paints.
        Host.MainScene.Set(cell, "m_CellImage", image);
        cell.gridStyle = style;
        cell.data = ai.grid[water];

        cell.Refresh(true);
        // Color32 converts exactly (40/255 and so on), so plain equality is enough.
        Assert.Equal((Color)style.m_MissColour, image.color);
    }

    [Fact]
    public void AMovableSelectionShowsItsOutlineAgainAndLightensAnAccentedCellKeepingItsTint()
    {
        var gridView = new GameObject("grid").AddComponent<UIGridView>();
        gridView.m_SlightlyAboveCellLayer = new GameObject("layer", typeof(RectTransform)).transform as RectTransform;
        var parent = new GameObject("preview", typeof(RectTransform)).transform as RectTransform;
        // A two-cell selection at (0,0) and (1,0).
        var selection = new UIGridPreviewMovableSelection(parent, new[] { new Coord(0, 0), new Coord(1, 0) }, gridView, true);
        GameObject outline = parent.Find("PreviewOutlineValid").gameObject;

        // Turns the outline off and back on; the assertion checks that the second call reactivates
        // it.
        selection.EnableOutline(false);
        selection.EnableOutline(true);
        Assert.True(outline.activeSelf);

        selection.SetAccentedHighlight(new Coord(1, 0));
        selection.SetValid(false);
        // Children come in creation order, so cells[1] is the accented (1,0) cell.
        var cells = gridView.m_SlightlyAboveCellLayer.GetComponentsInChildren<UnityEngine.UI.Image>();
        Assert.Equal(cells[0].color.a, cells[1].color.a, 3);
        // Invalid or not, the accented cell keeps the plain cell's alpha and is 0.1 lighter in
        // red, compared to three decimals.
        Assert.Equal(cells[0].color.r + 0.1f, cells[1].color.r, 3);
    }

    /// <summary>ActionSingleShot.Do up to its feedback (which draws on the in-game grid view).</summary>
    static void _Shoot(Game game, GamePlayer shooter, Coord target)
    {
        var shot = new ActionSingleShot(shooter.playerId, target);
        Assert.Equal(EActionErrorCode.None, shot.CanDo(game));
        // Attacks the cell and then registers the shot. Registering is what lets later CanDo calls
        // see a shot already taken this turn.
        ActionUtils.AttackCell(game, shot, shooter.playerId, target, true, GamePlayer.EState.SingleShot);
        game.RegisterAction(shot);
    }

    [Fact]
    public void AbilityRulesCheckEnergyTheTurnLimitTheFleetAndTheJammer()
    {
        Game game = SoloGame.Build();
        GamePlayer human = SoloGame.Deploy(game), ai = game.players[1];
        game.currentPlayerTurn = human.playerId;
        Ability bomb = human.FindAbility("BB");
        var firstBomb = new ActionBomb(human.playerId, bomb, new Coord(0, 0));

        // A new player has no energy, so the bomb is refused until Energy is set.
        Assert.Equal(EActionErrorCode.PlayerMustHaveEnergyRule, firstBomb.CanDo(game));
        human.Energy = 10;
        Assert.Equal(EActionErrorCode.None, firstBomb.CanDo(game));
        // Registered without being executed, the bomb still counts toward this turn's limit, so a
        // second bomb is refused.
        game.RegisterAction(firstBomb);
        Assert.Equal(EActionErrorCode.AbilityUsageLimitNotReachedRule, new ActionBomb(human.playerId, bomb, new Coord(5, 5)).CanDo(game));
        Ability jammer = SoloGame.Give(ai, "JM", 3, 1);
        // The jammer sits on the AI's fleet, so the human may not use it.
        Assert.Equal(EActionErrorCode.PlayerFleetMustHaveAbilityRule, new ActionJammer(human.playerId, jammer).CanDo(game));

        // The AI jams on its turn: the human's abilities are unavailable on the next one.
        game.EndTurn();
        // On the AI's turn, before any jam, the human's bomb state is still available.
        Assert.Equal(EStateTransitionErrorCode.None, human.Logic.IsStateAvailable(GamePlayer.EState.Bomb));
        ai.Energy = 5;
        // The jammer's cost of 3 is taken from 5, leaving 2.
        Assert.Equal(EActionErrorCode.None, game.ExecuteAction(new ActionJammer(ai.playerId, jammer)));
        Assert.Equal(2, ai.Energy);
        game.EndTurn();
        // After the jam, the human's next turn blocks the bomb state.
        Assert.Equal(EStateTransitionErrorCode.OpponentHasNotUsedJammerRule, human.Logic.IsStateAvailable(GamePlayer.EState.Bomb));
    }

    /// <summary>The abilities whose actions draw nothing on the in-game grid view (the others build
    /// their Feedback* on it, a prefab): each through Game.ExecuteAction on its two targets.</summary>
    [Theory]
    [InlineData("SH", Cell.State.SHIELD)]
    [InlineData("DC", Cell.State.DECOY)]
    [InlineData("NM", Cell.State.NEAR_MISS)]
    [InlineData("GP", Cell.State.HIT)]
    public void AbilityActionsChangeTheGridsAsTheySay(string id, Cell.State expected)
    {
        Game game = SoloGame.Build();
        GamePlayer human = SoloGame.Deploy(game), ai = game.players[1];
        game.currentPlayerTurn = human.playerId;
        Ability ability = SoloGame.Give(human, id, 3, 2);
        human.Energy = 3;
        // Shield and decoy work on the user's own grid; near-miss and guided projectiles work on
        // the opponent's.
        Grid grid = id == "SH" || id == "DC" ? human.grid : ai.grid;
        // Near-miss targets are water cells with at least one intact compartment within one cell.
        Coord[] targets =
            id == "SH" ? SoloGame.Cells(human.fleet[4]).Take(2).ToArray()
            : id == "DC" ? human.grid.cellList.Where(c => c.ship == null).Take(2).Select(c => c.id).ToArray()
            : id == "GP" ? SoloGame.Cells(ai.fleet[4]).Take(2).ToArray()
            : ai.grid.cellList.Where(c => c.ship == null && GridLogic.GetNumIntactCompartmentsNearLocation(ai.grid, c.id, 1, false) > 0).Take(2).Select(c => c.id).ToArray();
        // Near-miss targets are attacked first, and the action is expected to turn these missed
        // cells into NEAR_MISS.
        if (id == "NM") foreach (Coord c in targets) ai.grid[c].Attack();
        GameAction action =
            id == "SH" ? new ActionShield(human.playerId, ability, targets)
            : id == "DC" ? new ActionDecoy(human.playerId, ability, targets)
            : id == "NM" ? new ActionNearMissDetector(human.playerId, ability, targets)
            : (GameAction)new ActionGuidedProjectiles(human.playerId, ability, targets);

        Assert.Equal(EActionErrorCode.None, game.ExecuteAction(action));
        Assert.All(targets, c => Assert.Equal(expected, grid[c].state));
        // A cost of 3 against Energy 3 leaves 0, and accuracy 2 matches the two targets.
        Assert.Equal(0, human.Energy);
    }
}
