// Tests of the online jobs (remote play, service), through the
// game's own GameSparksService/GSChallenges/GSMatchmaking/RemotePlayerLogic on the engine and service
// stand-ins. The game's client is GSClient.Default; a second player is a client the test drives.
using System;
using System.Collections.Generic;
using System.Linq;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Descriptor;
using Battleship.Data.Logic;
using Battleship.GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using GameSparks.StandIn;
using UnityEngine;
using Xunit;

/// <summary>The main scene as the host loads it, woken and stepped until the device is signed in.</summary>
static class TestApp
{
    public const string Arena = "StraitofGibraltar";

    public static string Boot()
    {
        PlayerPrefs.SetInt("user_consent", 1);
        EngineTest.LoadScene().Wake();
        Until(() => GS.Authenticated && GameSparksService.Instance.playerId != null);
        return GameSparksService.Instance.playerId;
    }

    /// <summary>Steps the frame loop until the condition holds (at most the given game time).</summary>
    public static void Until(Func<bool> done, float seconds = 10f)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) EngineLoop.Step(1f / 60f);
        Assert.True(done());
    }

    /// <summary>A second player on another device, signed in to the same service.</summary>
    public static GSClient SecondClient()
    {
        var client = new GSClient();
        client.Connect();
        new DeviceAuthenticationRequest(client).Send(null);
        Until(() => client.Authenticated);
        return client;
    }

    /// <summary>Sends a LogEvent from the given client and returns its scriptData once answered.</summary>
    public static GSData LogEvent(GSClient client, string key, params (string Name, object Value)[] attributes)
    {
        var request = new LogEventRequest(client).SetEventKey(key);
        foreach (var a in attributes)
        {
            if (a.Value is GSData d) request.SetEventAttribute(a.Name, d);
            else request.SetEventAttribute(a.Name, a.Value.ToString());
        }
        GSData answer = null;
        request.Send(r => answer = r.ScriptData ?? new GSData());
        Until(() => answer != null);
        return answer;
    }

    public static GSData Matchmaking(GSClient client, string action, GSRequestData json) =>
        LogEvent(client, "MatchmakingAction", ("action", action), ("json", json)).GetGSData("json");

    public static GameModifiers Modifiers(EVariation variation) => new GameModifiers
    {
        ChainedShotsEnabled = true, GridSize = 10, GameMode = EGameMode.Commanders, Variation = variation,
    };

    /// <summary>Places the player's fleet at random and commits it as FleetDeploymentMenu does.</summary>
    public static void Deploy(Game game, GamePlayer player)
    {
        Ship[] ships = FleetDesc.CreateFleetInstance(player, player.GetFleetDescriptor());
        GridLogic.RandomPlaceShips(player.grid, ships, false);
        player.fleet = ships;
        player.LoadAbilities();
        foreach (Ship ship in ships)
        {
            ship.Resolve(player);
            Assert.Equal((int)GridLogic.ErrorCode.NONE, GridLogic.AttachShip(player.grid, ship));
        }
        player.Logic.Init(game, player);
    }
}

[Collection("Engine")]
public class OnlineTests : EngineTest
{
    readonly string m_Me;
    public OnlineTests() => m_Me = TestApp.Boot();
    GSChallenges Challenges => GameSparksService.Instance.gsChallengesHandler;

    [Fact]
    public void MatchmakingSearchPollsUntilASecondPlayerIsFoundAndOpensTheirLobby()
    {
        var other = TestApp.SecondClient();
        int result = -9;
        GSData found = null;
        Challenges.DoMatchmaking(EGameMode.Commanders, (r, data) => { result = r; found = data; });
        EngineLoop.Run(1f);
        Assert.Null(found);     // nobody else searching: the answer is "poll again"

        var theirs = TestApp.Matchmaking(other, "find_opp", new GSRequestData().Add("gameMode", EGameMode.Commanders));
        Assert.Equal(2, theirs.GetInt("result"));
        TestApp.Until(() => found != null, 5f);     // the game's next poll (3 s later) finds the lobby
        Assert.Equal(0, result);
        var lobby = found.GetGSData("lobby");
        Assert.Equal(new[] { m_Me, other.PlayerId }.OrderBy(x => x),
            new[] { lobby.GetGSData("player1").GetString("id"), lobby.GetGSData("player2").GetString("id") }.OrderBy(x => x));
    }

    [Fact]
    public void FriendCodeHostedByASecondClientIsJoinedByTheGameAndAWrongCodeIsRefused()
    {
        var other = TestApp.SecondClient();
        string code = TestApp.Matchmaking(other, "host_game_code", new GSRequestData().Add("gameMode", EGameMode.Commanders)).GetString("code");
        var results = new List<(int Code, GSData Data)>();
        Challenges.JoinGameCode(code, (r, data) => results.Add((r, data)));
        TestApp.Until(() => results.Count == 1);
        Assert.Equal(2, results[0].Code);
        Assert.Equal(other.PlayerId, results[0].Data.GetGSData("opp").GetString("id"));
        Assert.Equal(code, Challenges.LastMMCode);

        Challenges.JoinGameCode("no-such-code", (r, data) => results.Add((r, data)));
        TestApp.Until(() => results.Count == 2);
        Assert.Equal(-1, results[1].Code);
    }

    [Fact]
    public void ActionChainsCrossBetweenTheClientsAndAreAppliedInOrderByRemotePlayerLogicOnce()
    {
        // A friend game: the game hosts a code, the second client joins it; both are lobby-ready and deploy.
        string code = null;
        Challenges.HostGameCode(EGameMode.Commanders, TestApp.Arena, (r, data) => code = data.GetString("code"));
        TestApp.Until(() => code != null);
        var other = TestApp.SecondClient();
        string otherId = other.PlayerId;
        TestApp.Matchmaking(other, "join_game_code", new GSRequestData().Add("code", code));

        var game = new Game(new[] { EPlayerType.Human, EPlayerType.Remote }, TestApp.Modifiers(EVariation.InviteFriend), TestApp.Arena, "ENG", null);
        GamePlayer human = game.players[0];
        human.playerdisplayName = GameSparksService.Instance.playerDisplayName;
        TestApp.Deploy(game, human);
        Challenges.SetLobbyReady(TestApp.Arena, "ENG", "ENG", null);
        TestApp.Matchmaking(other, "lobby_ready", new GSRequestData());

        var theirGame = new Game(new[] { EPlayerType.Human, EPlayerType.AI }, TestApp.Modifiers(EVariation.Solo), TestApp.Arena, "ENG", "AAF");
        theirGame.players[1].playerId = otherId;     // the AI's fleet is placed by the game itself
        TestApp.Matchmaking(other, "deploy_ready", new GSRequestData().Add("player1", JsonUtility.ToJson(theirGame.players[1])));
        bool started = false;
        Challenges.SetDeployReady(human, null, (r, data) => { game.UpdateGamePlayers(data, null); started = true; });
        TestApp.Until(() => started);
        string cid = Challenges.currentChallengeId;
        GamePlayer remote = game.GetPlayerById(otherId);
        Assert.IsType<Battleship.GameLogic.Player.RemotePlayerLogic>(remote.Logic);

        // A refused action (its challenge is over) holds back none sent after it.
        Challenges.DoActionRequest("ended-challenge", "0", "{}", null);
        // The game's action goes out as an ActionFactory chain and reaches the other client.
        Assert.Equal(EActionErrorCode.None, game.ExecuteAction(new ActionGiveEnergy(human.playerId, 2, ActionGiveEnergy.EReason.TurnStarted)));
        TestApp.Until(() => Relayed(other).Count == 1);
        var sent = Relayed(other)[0].GetGSData("json").GetGSDataList("chain").ConvertAll(a => ActionFactory.Deserialise(a.JSON));
        var given = Assert.IsType<ActionGiveEnergy>(Assert.Single(sent));
        Assert.Equal((human.playerId, 2), (given.playerId, given.m_Energy));

        // The other's chain: energy, then a shield that only that energy pays for; the game applies
        // it in that order. Its ack is lost (the game's client drops offline), so the service sends
        // it again on the game's next update, under the same index, and it is not applied twice.
        if (game.currentPlayerTurn != otherId) game.EndTurn();
        int energy = remote.Energy;
        Coord[] shielded = remote.grid.cellList.Where(c => c.ship != null).Take(2).Select(c => c.id).ToArray();
        SendChain(other, cid, new ActionGiveEnergy(otherId, 4, ActionGiveEnergy.EReason.TurnStarted),
            new ActionShield(otherId, remote.FindAbility("SH"), shielded));
        GSClient.Default.Disconnect();
        TestApp.Until(() => remote.grid[shielded[1]].state == Cell.State.SHIELD);
        Assert.Equal(energy, remote.Energy);
        GSClient.Default.Connect();
        int received = GSClient.Default.Messages.Count;
        Challenges.UpdateChallenge(null);
        EngineLoop.Run(0.5f);
        Assert.Single(GSClient.Default.Messages.Skip(received), m => m.BaseData.GetString("extCode") == "ActionRequest");
        Assert.Equal(energy, remote.Energy);
    }

    static List<GSData> Relayed(GSClient client) =>
        client.Messages.Where(m => m.BaseData.GetString("extCode") == "ActionRequest").Select(m => m.BaseData.GetGSData("data")).ToList();

    /// <summary>What GameSparksRemotePlayerHandler.Notify sends, from the second client (the service relays it at once).</summary>
    static void SendChain(GSClient client, string cid, params GameAction[] chain) =>
        new LogEventRequest(client).SetEventKey("ActionRequest").SetEventAttribute("challengeId", cid)
            .SetEventAttribute("messageId", Guid.NewGuid().ToString("N") + "_CHAIN")
            .SetEventAttribute("json", new GSRequestData(ActionFactory.Serialise(chain))).SetEventAttribute("actionId", "CHAIN").Send(null);
}
