// The jobs "ownership of bundles", "restore", "consumables" and "forfeit": the game's IAPController,
// Utils ownership checks, GameSparks consumable handler and GameController, joined as AppController.Awake
// joins them, over the store and service stand-ins. A product is paid for only through StandInStore.MarkPaid.
using System;
using System.IO;
using Battleship;
using Battleship.Data;
using Battleship.Data.Action;
using FENLEREN.Purchasing;
using GameSparks.StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[Collection("Engine")]
public class ShopTests : EngineTest
{
	public ShopTests()
	{
		Start();
	}

	/// <summary>A fresh install: the main scene (as the host loads it), woken and run until signed in; the
	/// store keeps what the account bought.</summary>
	void Start()
	{
		EngineLoop.Reset();
		GSServer.Reset();
		Application.persistentDataPath = Path.Combine(m_Dir, Guid.NewGuid().ToString("N"));
		Boot(1f);
		Assert.True(GameSparks.Core.GS.Authenticated);
	}

	static void Buy(string productId, bool paid = true)
	{
		if (paid) StandInStore.MarkPaid(productId);
		IAPController.Instance.Purchase(productId);
		EngineLoop.Run(0.5f);
	}

	[Fact]
	public void BundleAndSeasonPassOwnTheirItemsAndMakeThemAvailable()
	{
		Buy("bundle_vik", paid: false);
		Assert.False(Utils.CheckIapOwned("bundle_vik"));

		Buy("bundle_vik");
		Assert.True(Utils.CheckIapOwned("commander_vik"));
		Assert.True(Utils.CheckIapOwned("arena_balticsea"));
		Assert.False(Utils.CheckIapOwned("commander_npl"));
		// pack_queens also holds AAF and ColossusBay.
		Assert.False(Utils.CheckIapOwned("pack_queens"));
		Assert.Equal(new[] { "ENG", "IGN", "VIK" }, Utils.GetAvailableCommanders());
		Assert.Contains("BalticSea", Utils.GetAvailableArenas());

		Buy("season_pass");
		Assert.True(Utils.CheckIapOwned("commander_npl"));
		Assert.True(Utils.CheckIapOwned("pack_sails"));
		Assert.Equal(DataStore.ListPossibleCommanders(), Utils.GetAvailableCommanders());
		Assert.Equal(DataStore.ListPossibleArenas(), Utils.GetAvailableArenas());
	}

	[Fact]
	public void AReinstallFindsWhatTheAccountBought()
	{
		Buy("commander_ryn");
		Assert.True(Utils.CheckIapOwned("commander_ryn"));

		Start();
		Assert.True(Utils.CheckIapOwned("commander_ryn"));
		Assert.False(Utils.CheckIapOwned("commander_vik"));
		Assert.Contains("RYN", Utils.GetAvailableCommanders());
	}

	[Fact]
	public void ConsumablesAreTheGoodsTheServiceHolds()
	{
		var iap = IAPController.Instance;
		Buy("commander_aaf");
		iap.ForceConsumableReload();
		EngineLoop.Run(0.2f);
		Assert.Equal(1, iap.GetNumConsumables("commander_aaf"));

		bool? used = null;
		iap.UseConsumable("commander_aaf", 1, ok => used = ok);
		EngineLoop.Run(0.2f);
		Assert.True(used);
		Assert.Equal(0, iap.GetNumConsumables("commander_aaf"));

		iap.UseConsumable("commander_aaf", 1, ok => used = ok);
		EngineLoop.Run(0.2f);
		Assert.False(used);
	}

	[Fact]
	public void AnArenaChosenAsTheSelectionMenuDoesShowsItsBackgroundGreyedWhileLocked()
	{
		var mask = GameController.Instance.m_BackgroundTexture.GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>();
		// ArenaScrollView's lock, then ArenaSelectionMenu._UpdateArenaDetails.
		foreach (string arena in new[] { "Montevideo", "StraitofGibraltar" })
		{
			string iapId = "arena_" + arena.ToLower();
			bool locked = IAPController.Instance.GetProductMetadata(iapId) != null && !Utils.CheckIapOwned(iapId);
			GameController.Instance.SetArenaBackground(arena, !locked, locked, "frontend");
			Assert.Equal(arena == "Montevideo" ? 1 : 0, mask.GrayscaleAmount);
		}
	}

	[Fact]
	public void ForfeitInASoloGameEndsItAndReturnsToTheMainMenu()
	{
		var modifiers = new GameModifiers { ChainedShotsEnabled = true, GridSize = 10, GameMode = EGameMode.Classic, Variation = EVariation.Solo };
		var game = new Game(new[] { EPlayerType.Human, EPlayerType.AI }, modifiers, "StraitofGibraltar", "ENG", "IGN");
		// FleetDeploymentMenu sets the game; its pause menu's Quit confirms through ForfeitGame.
		GameController.Instance.SetGame(game);

		var e = Assert.Throws<MissingReferenceException>(() => GameController.Instance.ForfeitGame());
		Assert.Contains("MainMenu", e.Message);
		Assert.Null(GameController.Instance.GetGame());
		Assert.Equal(ActionForfeitGame.TYPE_ID, game.history.GetGameTurn(game.currentTurn).actions[0].type);
	}
}
