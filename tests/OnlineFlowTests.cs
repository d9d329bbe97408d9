// Online jobs through the game's own code (GSChallenges, GSMatchmaking, GameController, GameLogic) on the
// engine and service stand-ins: forfeit, disconnect and the AI stand-in, a Facebook friend's challenge
// accepted and declined, and the local-multiplayer lobby.
using System;
using System.Collections.Generic;
using Battleship;
using Battleship.GameSparks;
using GameSparks.Core;
using GameSparks.StandIn;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class OnlineFlowTests : EngineTest
{
	readonly ITestOutputHelper m_Out;
	readonly List<string> m_Log = new List<string>();

	public OnlineFlowTests(ITestOutputHelper output)
	{
		m_Out = output;
		Application.logMessageReceived += _OnLog;
	}

	public override void Dispose()
	{
		Application.logMessageReceived -= _OnLog;
		Facebook.Unity.FB.LogOut();
		base.Dispose();
	}

	void _OnLog(string msg, string stack, LogType type) { m_Log.Add(msg); m_Out.WriteLine("[" + type + "] " + msg); }

	/// <summary>The main scene as the host loads it (its menus are prefabs, which are not written), woken and signed in.</summary>
	static GSChallenges SignIn()
	{
		MainScene scene = LoadScene();
		scene.Wake();
		Debug.unityLogger.logEnabled = true;
		for (int i = 0; i < 10 && scene.Service.playerId == null; i++) EngineLoop.Step();
		return scene.Service.gsChallengesHandler;
	}

	/// <summary>Another player's device: signs in and talks to the service by hand.</summary>
	static GSClient Opponent()
	{
		var c = new GSClient();
		c.Connect();
		new GameSparks.Api.Requests.DeviceAuthenticationRequest(c).Send(null);
		c.Pump();
		return c;
	}

	static GSData Ask(GSClient c, string action, GSData json)
	{
		GSData got = null;
		new GameSparks.Api.Requests.LogEventRequest(c).SetEventKey("MatchmakingAction").SetEventAttribute("action", action)
			.SetEventAttribute("json", json).Send(r => got = r.ScriptData.GetGSData("json"));
		c.Pump();
		return got;
	}

	/// <summary>Steps frames until done, for at most the given real seconds (presence and game updates go by the clock).</summary>
	static void StepUntil(Func<bool> done, double seconds = 5)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < seconds) { EngineLoop.Step(); System.Threading.Thread.Sleep(5); }
		Assert.True(done());
	}

	const string Arena = "BalticSea";

	static Battleship.Data.GameModifiers Mods(Battleship.Data.EVariation v) => new Battleship.Data.GameModifiers
		{ ChainedShotsEnabled = true, GridSize = 10, GameMode = Battleship.Data.EGameMode.Commanders, Variation = v };

	/// <summary>A game code hosted by this game and joined by another device, then readied and deployed (the head-to-head and deploy menus' calls).</summary>
	static (Battleship.Data.Game game, GSClient opp) StartMatch(GSChallenges ch)
	{
		string code = null;
		ch.HostGameCode(Battleship.Data.EGameMode.Commanders, Arena, (r, d) => code = d.GetString("code"));
		StepUntil(() => code != null);
		var opp = Opponent();
		Assert.Equal(2, Ask(opp, "join_game_code", new GSData().Set("code", code).Set("json", new GSData().Set("commander", "ENG"))).GetInt("result"));
		ch.SetLobbyReady(Arena, "ENG", "ENG", null);
		Ask(opp, "lobby_ready", new GSData().Set("lm_lobby", false));
		EngineLoop.Step(); EngineLoop.Step();

		var fleets = new Battleship.Data.Game(new[] { Battleship.Data.EPlayerType.AI, Battleship.Data.EPlayerType.AI }, Mods(Battleship.Data.EVariation.Solo), Arena, "ENG", "ENG");
		var game = new Battleship.Data.Game(new[] { Battleship.Data.EPlayerType.Human, Battleship.Data.EPlayerType.Remote }, Mods(Battleship.Data.EVariation.InviteFriend), Arena, "ENG", "ENG");
		GameController.Instance.SetGame(game);
		GSData started = null;
		ch.SetDeployReady(JsonUtility.FromJson<Battleship.Data.GamePlayer>(JsonUtility.ToJson(fleets.players[0])), null, (r, d) => started = d);
		EngineLoop.Step(); EngineLoop.Step();
		fleets.players[1].playerId = opp.PlayerId;
		Ask(opp, "deploy_ready", new GSData().Set("player1", JsonUtility.ToJson(fleets.players[1])));
		StepUntil(() => started != null);
		game.UpdateGamePlayers(started, null);
		return (game, opp);
	}

	static void ActionRequest(GSClient c, string challengeId, params Battleship.Data.Action.GameAction[] chain) =>
		new GameSparks.Api.Requests.LogEventRequest(c).SetEventKey("ActionRequest").SetEventAttribute("challengeId", challengeId)
			.SetEventAttribute("messageId", DateTime.UtcNow.Ticks + "_" + c.PlayerId + "_CHAIN").SetEventAttribute("actionId", "CHAIN")
			.SetEventAttribute("json", new GSRequestData(Battleship.Data.Action.ActionFactory.Serialise(chain))).Send(null);

	static bool Got(GSClient c, string extCode) { c.Pump(); return c.Messages.Exists(m => m.BaseData.GetString("extCode") == extCode); }

	static GSData Data(GSClient c, string extCode) =>
		c.Messages.FindLast(m => m.BaseData.GetString("extCode") == extCode).BaseData.GetGSData("data").GetGSData("data");

	/// <summary>The opponent forfeits (its ForfeitGame's chain, ActionForfeitGame) or its connection drops, on its turn:
	/// the game's presence check (GameUpdate) finds it offline and the AI plays on for it.</summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AnOpponentWhoForfeitsOrDropsIsPlayedOnByTheAI(bool forfeit)
	{
		var ch = SignIn();
		var (game, opp) = StartMatch(ch);
		var remote = game.GetPlayerById(opp.PlayerId);
		game.currentPlayerTurn = remote.playerId;
		if (forfeit)
		{
			ActionRequest(opp, ch.currentChallengeId, new Battleship.Data.Action.ActionForfeitGame(opp.PlayerId));
			StepUntil(() => game.history.History.Exists(t => t.actions.Exists(a => a.type == "FG" && a.playerId == opp.PlayerId)));
		}
		else
			opp.Disconnect();
		StepUntil(() => remote.logicType == Battleship.Data.GamePlayer.ELogicType.AI);
		Assert.IsType<Battleship.GameLogic.Player.AIPlayerLogic>(remote.Logic);
		StepUntil(() => m_Log.Exists(l => l.Contains("[AI.AIPlayerLogic] AI will do")));
	}

	/// <summary>The game challenges a Facebook friend (CreateFriendMatch with the friend's Facebook id); then the friend
	/// challenges the game's player back by its Facebook id: the invite (GSChallenges.ReceivedInvite; its prompt is a
	/// prefab) is declined, as the prompt's "no" does, then a second one accepted, as "yes" joins its code.</summary>
	[Fact]
	public void FacebookFriendChallengeIsDeclinedThenAccepted()
	{
		var ch = SignIn();
		string myFacebookId = Facebook.Unity.StandInFacebook.UserId;
		var friend = Opponent();
		Facebook.Unity.StandInFacebook.UserId = "10000000000042";
		Facebook.Unity.FB.LogInWithReadPermissions(new List<string> { "user_friends" }, null);
		new GameSparks.Api.Requests.FacebookConnectRequest(friend).SetAccessToken(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString).Send(null);
		friend.Pump();
		Facebook.Unity.StandInFacebook.UserId = myFacebookId;
		Facebook.Unity.FB.LogInWithReadPermissions(new List<string> { "user_friends" }, null);
		GameSparksService.Instance.gsAuth.AuthenticateFacebook(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, null);
		EngineLoop.Step(); EngineLoop.Step();
		Facebook.Unity.StandInFacebook.AddFriend("10000000000042", "Friend");
		string listed = null;
		AppController.Instance.facebook.LoadFBFriends((id, name, avatar) => listed = avatar != null ? id : null, null);
		StepUntil(() => listed != null);

		string code = null;
		ch.CreateFriendMatch(listed, Battleship.Data.EGameMode.Commanders, Arena, GSMatchmaking.EOPPTYPE.FB, (r, d) => code = d.GetString("code"));
		StepUntil(() => code != null);
		Assert.True(Got(friend, "ReceivedInvite"));
		Assert.Equal(code, Data(friend, "ReceivedInvite").GetString("code"));

		for (int answer = 0; answer < 2; answer++)
		{
			var hosted = Ask(friend, "host_game_code", new GSData().Set("json", new GSData().Set("stars", 7)).Set("arenas", new List<string> { Arena })
				.Set("gameMode", "Commanders").Set("fbInvite", myFacebookId));
			StepUntil(() => GSClient.Default.Messages.Exists(m => m.BaseData.GetString("extCode") == "ReceivedInvite"
				&& m.BaseData.GetGSData("data").GetGSData("data").GetString("code") == hosted.GetString("code")));
			if (answer == 0)
			{
				ch.LeaveGameCode(hosted.GetString("code"), true);
				StepUntil(() => Got(friend, "ReceivedOppLeftGameCode"));
				Assert.False(ch.IsMatchmaking());
				continue;
			}
			GSData joined = null;
			ch.JoinGameCode(hosted.GetString("code"), (r, d) => joined = r == 2 ? d : null);
			StepUntil(() => joined != null);
			Assert.Equal(friend.PlayerId, joined.GetGSData("opp").GetString("id"));
			Assert.Equal(7, joined.GetInt("oppStars"));
			Assert.Equal(Battleship.Data.EGameMode.Commanders, (Battleship.Data.EGameMode)Enum.Parse(typeof(Battleship.Data.EGameMode), joined.GetString("gameMode")));
			Assert.True(Got(friend, "OppJoinedGameCode"));
		}
	}

	/// <summary>This game as the local-multiplayer host screen: two companion phones join its code, it syncs the lobby
	/// phase to them (lm_lobby_sync), they ready, pick arena and commanders and deploy, and the host starts the
	/// challenge from HOST_ChallengeStarted.</summary>
	[Fact]
	public void LocalMultiplayerHostSyncsThePhonesAndStartsTheirChallenge()
	{
		var ch = SignIn();
		string code = null;
		ch.HostGameCode(Battleship.Data.EGameMode.Commanders, null, (r, d) => code = d.GetString("code"), true);
		StepUntil(() => code != null);
		var phones = new[] { Opponent(), Opponent() };
		foreach (var phone in phones)
			Assert.Equal(0, Ask(phone, "join_game_code", new GSData().Set("code", code).Set("json", new GSData().Set("commander", "ENG")
				.Set("arenas", new List<string> { Arena }))).GetInt("result"));
		StepUntil(() => GSClient.Default.Messages.Exists(m => m.BaseData.GetString("extCode") == "LobbyCreated"));
		int synced = -1;
		ch.UpdateLMLobbyPhase(Data(GSClient.Default, "LobbyCreated").GetGSData("lobby").GetString("id"), GSMatchmaking.EMatchmakingSyncLM.Connect, false, (r, d) => synced = r);
		StepUntil(() => synced >= 0);
		foreach (var phone in phones)
		{
			Assert.True(Got(phone, "LMLobbySync"));
			Assert.Equal((int)GSMatchmaking.EMatchmakingSyncLM.Connect, Data(phone, "LMLobbySync").GetInt("phase"));
		}

		var fleets = new Battleship.Data.Game(new[] { Battleship.Data.EPlayerType.AI, Battleship.Data.EPlayerType.AI }, Mods(Battleship.Data.EVariation.Solo), Arena, "ENG", "ENG");
		Ask(phones[1], "lobby_ready", new GSData().Set("lm_lobby", true).Set("claim_owner", true));
		Ask(phones[0], "lobby_ready", new GSData().Set("lm_lobby", true).Set("claim_owner", false));
		Ask(phones[1], "change_arena", new GSData().Set("arena", Arena).Set("confirmed", true));
		for (int i = 0; i < 2; i++)
		{
			Ask(phones[i], "change_commander", new GSData().Set("commander", "ENG"));
			Ask(phones[i], "lobby_ready", new GSData().Set("lm_lobby", false));
		}
		for (int i = 0; i < 2; i++)
		{
			fleets.players[i].playerId = phones[i].PlayerId;
			Ask(phones[i], "deploy_ready", new GSData().Set("player1", JsonUtility.ToJson(fleets.players[i])));
		}
		phones[0].Pump();
		var started = (GameSparks.Api.Messages.ChallengeStartedMessage)phones[0].Messages.Find(m => m is GameSparks.Api.Messages.ChallengeStartedMessage);
		string challengeId = started.Challenge.ChallengeId;
		StepUntil(() => ch.currentChallengeId == challengeId);
		Assert.True(ch.isHost);
		Assert.False(ch.IsMatchmaking());
	}
}
