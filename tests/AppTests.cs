// Tests of the start, purchase, consent and rate-prompt jobs, through the game's own classes on the
// engine, service and store stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battleship.Data.Action;
using Battleship.GameSparks;
using Battleship.Missions;
using Battleship.Rate;
using FENLEREN.GDPR;
using FENLEREN.Purchasing;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using GameSparks.StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[Collection("Engine")]
public class AppTests : EngineTest
{
	/// <summary>
	/// Each test boots into a fresh settings object, so clearing both values here makes the boot's
	/// own credential choice the only one the tests can read.
	/// </summary>
	public AppTests()
	{
		// Both fields start empty, so the consent tests can tell which credential, consent or
		// no_consent, the launch picked from the stored answer.
		GameSparksSettings.Credential = GameSparksSettings.ApiSecret = null;
	}

	/// <summary>
	/// Boots once on an empty device folder, then checks four things: the first-run profile, the
	/// three starting missions, the sign-in, and that ActionFactory can rebuild every GameAction
	/// subclass from its type id alone.
	/// </summary>
	[Fact]
	public void StartBuildsAFirstRunProfileSignsInAndRegistersEveryAction()
	{
		var user = Boot().AppController.User;
		Assert.Equal("ENG", user.equipedCommanderId);
		Assert.Equal("StraitofGibraltar", user.equipedArenaId);
		Assert.Equal(0, user.stars);
		Assert.True(user.gameSettings.music && user.gameSettings.sfx);
		Assert.Equal(1f, user.gameSettings.musicVolume);

		var missions = MissionSystem.Instance.GetMissions();
		Assert.Equal(3, missions.Count);
		Assert.Equal(EMission.PlayFirstGameMission, missions[0].key);

		Assert.True(GSClient.Default.Authenticated);
		Assert.Equal(GSClient.Default.PlayerId, GameSparksService.Instance.playerId);

		// The action types are found by reflection over GameAction's assembly, so adding a
		// subclass changes the expected 26 and needs a public static TYPE_ID for the loop below.
		var actions = typeof(GameAction).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GameAction))).ToList();
		Assert.Equal(26, actions.Count);
		foreach (var t in actions)
		{
			string tid = (string)t.GetField("TYPE_ID", BindingFlags.Static | BindingFlags.Public).GetValue(null);
			// A JSON object holding only the tid key must be enough for Deserialise to choose the
			// concrete type; only the type of the result is checked.
			Assert.IsType(t, ActionFactory.Deserialise("{\"tid\":\"" + tid + "\"}"));
		}
	}

	/// <summary>
	/// The same product is bought twice: the store declines it while it is unmarked, and after
	/// MarkPaid it succeeds and becomes owned, while another commander stays unowned.
	/// </summary>
	[Fact]
	public void AnUnpaidPurchaseLeavesTheCommanderLockedAndAPaidOneUnlocksIt()
	{
		Boot();
		var iap = IAPController.Instance;
		var failed = new List<string>();
		var succeeded = new List<string>();
		// The product id and the reason go into one string, so the assertion checks both.
		iap.OnPurchaseFailed += (pm, reason) => failed.Add(pm.product_id + ":" + reason);
		iap.OnPurchaseSucceeded += (pm, startup) => succeeded.Add(pm.product_id);

		iap.Purchase("commander_ita");
		// Purchase results come through the engine loop, so game time is run before the lists are
		// read.
		EngineLoop.Run(0.5f);
		Assert.Equal(new[] { "commander_ita:PaymentDeclined" }, failed);
		Assert.Empty(succeeded);
		Assert.False(Battleship.Utils.CheckIapOwned("commander_ita"));

		StandInStore.MarkPaid("commander_ita");
		iap.Purchase("commander_ita");
		EngineLoop.Run(0.5f);
		Assert.Equal(new[] { "commander_ita" }, succeeded);
		Assert.True(Battleship.Utils.CheckIapOwned("commander_ita"));
		Assert.False(Battleship.Utils.CheckIapOwned("commander_vik"));
	}

	/// <summary>
	/// Buys one product to obtain a genuine receipt, then asks both validators about a different
	/// product; every answer must be a refusal.
	/// </summary>
	[Fact]
	public void TheGamesValidatorsRefuseAReceiptNotIssuedForTheProduct()
	{
		Boot();
		var iap = IAPController.Instance;
		string receipt = null;
		iap.OnPurchaseSucceededWithReceipt += (pm, r) => receipt = r.ToString();
		StandInStore.MarkPaid("commander_vik");
		iap.Purchase("commander_vik");
		EngineLoop.Run(0.5f);

		var ita = iap.GetProductMetadata("commander_ita");
		// Only the product id text is swapped; the rest of the genuine receipt is left as it was.
		string forged = receipt.Replace("commander_vik", "commander_ita");
		var answers = new List<bool>();
		new LocalReceiptValidator().Validate(ita, receipt, false, answers.Add);
		new LocalReceiptValidator().Validate(ita, forged, false, answers.Add);
		new GamesparksReceiptValidator().Validate(ita, forged, false, answers.Add);
		// The loop runs after all three calls, so any answer delivered through it is collected
		// before the comparison.
		EngineLoop.Run(0.5f);
		Assert.Equal(new[] { false, false, false }, answers);
	}

	/// <summary>The splash scene's consent controller; its popups are bare (no labels or buttons, which the
	/// missing prefabs hold), so the answers are given through the callbacks the controller sets on them.</summary>
	static GDPRPopupController ConsentController()
	{
		// The holder is inactive, so the bare popups under it serve as prefab references and do
		// not wake by themselves.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var gdpr = new GameObject("GDPRPopupController").AddComponent<GDPRPopupController>();
		gdpr.TermsAndConditionsPopupPrefab = Bare<TermsAndConditionsPopup>(prefabs);
		gdpr.PrivacyPolicyPopupPrefab = Bare<PrivacyPolicyPopup>(prefabs);
		gdpr.DeclinedConsentPopupPrefab = Bare<DeclinedConsentPopup>(prefabs);
		gdpr.ParentalConsentPopup = Bare<ParentalConsentPopup>(prefabs);
		return gdpr;
	}

	/// <summary>
	/// Creates an empty object named after the component type, places it under the holder and
	/// returns the added component.
	/// </summary>
	static T Bare<T>(GameObject prefabs) where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		go.transform.SetParent(prefabs.transform);
		return go.AddComponent<T>();
	}

	static void Answer<T>(bool confirm) where T : Popup
	{
		// Last takes the most recently added popup of the type when more than one is present under
		// the controller.
		var popup = GDPRPopupController.Instance.GetComponentsInChildren<T>().Last();
		(confirm ? popup.OnConfirmCallback : popup.OnCancelCallback)();
	}

	static int Launches()
	{
		// Counting AppLaunched events before and after a boot shows whether that launch recorded
		// one.
		return MobileAnalyticsManager.GetOrCreateInstance("YOUR_APP_ID", null, null).RecordedEvents.Count(e => e.EventType == "AppLaunched");
	}

	/// <summary>
	/// Runs the first-run consent flow with privacy accepted or declined, then boots. The stored
	/// answer must decide whether a launch event is recorded and which credential signs in.
	/// </summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void FirstRunConsentIsStoredAsTheLaunchReadsIt(bool accept)
	{
		var gdpr = ConsentController();
		gdpr.OnAgeGateAllowed();	// the age gate's answer for 16 or over (its keypad is in its prefab)
		Answer<TermsAndConditionsPopup>(true);
		Answer<PrivacyPolicyPopup>(accept);
		// A decline is followed by the declined-consent popup, which must be confirmed before Done
		// holds.
		if (!accept) Answer<DeclinedConsentPopup>(true);

		Assert.True(gdpr.Done);
		Assert.False(gdpr.IsShowingPopup);
		// A default of -1 tells a missing key apart from a stored 0.
		Assert.Equal(accept ? 1 : 0, PlayerPrefs.GetInt("user_consent", -1));
		Assert.Equal(0, PlayerPrefs.GetInt("user_underage", -1));

		int launches = Launches();
		Boot();
		// Accepting adds exactly one AppLaunched event; declining adds none.
		Assert.Equal(accept ? 1 : 0, Launches() - launches);
		Assert.Equal(accept ? "consent" : "no_consent", GameSparksSettings.Credential);
		Assert.True(GSClient.Default.Authenticated);
	}

	/// <summary>
	/// Starts from stored consent and runs the consent procedure again without it. The adult case
	/// declines privacy and the underage case fails the parent challenge. Either way the device
	/// must sign in again under no_consent as a different player.
	/// </summary>
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AReviewEndingWithoutConsentSignsTheDeviceInAgainWithoutIt(bool underage)
	{
		PlayerPrefs.SetInt("user_consent", 1);
		PlayerPrefs.SetInt("user_underage", underage ? 1 : 0);
		var gdpr = ConsentController();
		Boot();
		// Kept so the later sign-in can be shown to give a new player id.
		string player = GSClient.Default.PlayerId;
		Assert.Equal("consent", GameSparksSettings.Credential);

		// The review from stored state (SettingsMenu's StartProcedure(true) opens the age gate's keypad first).
		bool granted = false, declined = false;
		gdpr.StartReviewProcedure(false, () => granted = true, () => declined = true);
		if (underage)
		{
			// With user_underage stored as 1, the procedure opens exactly one parental popup
			// instead of the terms.
			Assert.Single(gdpr.GetComponentsInChildren<ParentalConsentPopup>());
			gdpr.OnParentalConsentFailure();	// the parent challenge's answer after three wrong options
		}
		else
		{
			Answer<TermsAndConditionsPopup>(true);
			Answer<PrivacyPolicyPopup>(false);
			Answer<DeclinedConsentPopup>(true);
		}
		EngineLoop.Run(0.5f);

		// Only the decline callback may have run.
		Assert.True(declined && !granted);
		Assert.Equal(0, PlayerPrefs.GetInt("user_consent", -1));
		// Consent drops to 0, but the underage flag keeps its stored value.
		Assert.Equal(underage ? 1 : 0, PlayerPrefs.GetInt("user_underage", -1));
		Assert.Equal("no_consent", GameSparksSettings.Credential);
		Assert.True(GSClient.Default.Authenticated);
		Assert.NotEqual(player, GSClient.Default.PlayerId);
	}

	/// <summary>
	/// Two CheckGamesWon calls set the prompt flag. After it is cleared, three launch checks leave
	/// it unset, and the check run by a boot sets it on the fourth.
	/// </summary>
	[Fact]
	public void ThePromptFlagIsSetOnTheSecondWinThenOnEveryFourthLaunch()
	{
		var rate = RateController.Instance;
		rate.CheckGamesWon();
		Assert.False(rate.ShouldTriggerPopup());
		rate.CheckGamesWon();
		Assert.True(rate.ShouldTriggerPopup());

		PlayerPrefs.SetInt("rate_show_popup", 0);	// the prompt shown and closed
		for (int launch = 0; launch < 3; launch++)
		{
			rate.CheckLaunchTrigger();
			Assert.False(rate.ShouldTriggerPopup());
		}
		Boot(0.1f);	// the fourth launch
		Assert.True(rate.ShouldTriggerPopup());
	}

	/// <summary>
	/// The counters sit one step before each trigger, one won game and three launches, yet
	/// disable_rating must keep both from setting the flag.
	/// </summary>
	[Fact]
	public void NoPromptOnceRatingIsDisabled()
	{
		PlayerPrefs.SetInt("rate_won_games", 1);
		PlayerPrefs.SetInt("rate_launch_counter", 3);
		PlayerPrefs.SetInt("disable_rating", 1);	// as the Rate and Feedback answers store it
		var rate = RateController.Instance;
		rate.CheckGamesWon();
		PlayerPrefs.SetInt("rate_won_games", -1);	// launches count once the won-games trigger has fired
		rate.CheckLaunchTrigger();
		Assert.Equal(0, PlayerPrefs.GetInt("rate_show_popup", 0));

		// The flag is set by hand to show that ShouldTriggerPopup itself reads disable_rating, not
		// only the triggers.
		PlayerPrefs.SetInt("rate_show_popup", 1);
		Assert.False(rate.ShouldTriggerPopup());
	}
}
