/*
 * Boots the game process. On Awake it sets up the screen and editor, turns off Unity's logger, and
 * then initialises social login, the Steam controller, analytics, the GameSparks service,
 * missions, the saved user, purchasing and the rating prompt, and hides the cursor. Unity calls
 * Start after Awake, so Start can log a launch event and hook purchase analytics on the
 * AnalyticsSystem and IAPController that Awake has already prepared. The User object is shared
 * state: Awake loads it, the debug and remote commands save or reload it, and the purchase hook
 * reads its stars.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using GameSparks.Api.Responses;

namespace Battleship
{
    /// <summary>
    /// Process-wide controller built on FENLEREN.Singleton; Awake runs every subsystem setup once, in a
    /// fixed order.
    /// </summary>
    public class AppController: FENLEREN.Singleton<AppController>
    {
        public string AcceptedInvitationCode = "";
        public static string STORE_URL = @"https://play.google.com/store/apps/details?id=com.example.battleship";
        /// <summary>
        /// Static flag that is raised only in OnApplicationQuit and never cleared, so other code
        /// can tell that shutdown has begun.
        /// </summary>
        public static bool s_Quitting = false;
        /// <summary>
        /// Excluded from Unity serialization, so the inspector never overwrites it. It is
        /// constructed with the controller but holds no loaded data until Awake calls User.Init.
        /// </summary>
        [System.NonSerialized]
        public Data.User User = new Data.User();
        public string DeepLink = "";

        [SerializeField]
        private SocketIO.LogSocketComponent m_LogSocketComponent;

        /// <summary>
        /// Must be assigned in the inspector, because Awake calls Init on it with no null check.
        /// </summary>
        [SerializeField]
        GameSparks.GameSparksService m_GSService;

        private Facebook.BattleshipFacebook m_Facebook;
        /// <summary>
        /// Null until Awake runs _InitFacebook, so it should only be read after Awake.
        /// </summary>
        public Facebook.BattleshipFacebook facebook { get { return m_Facebook; } }

        private void Awake()
        {
            // Only in the editor does the game keep running while the window is unfocused.
            if(Application.isEditor)
            {
                Application.runInBackground = true;
            }

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Runs first, so Unity's logger is already off for every later init step.
            _InitSockets();

            _InitFacebook();

            FENLEREN.Steam.SteamController.Instance.Init("YOUR_STEAM_KEY");

            // Analytics is either initialised or disabled here, before Start logs its first event.
            _InitAnalytics();

            m_GSService.Init();

            Missions.MissionSystem.Instance.Init(3);

            User.Init();

            _InitIAPs();

            _CheckArgs();

            Rate.RateController.Instance.CheckLaunchTrigger();

            // Hidden last, after every subsystem has been set up.
            Cursor.visible = false;
        }

        private void OnApplicationQuit()
        {
            // Raised before objects are torn down on quit, so their own teardown code can check
            // it.
            s_Quitting = true;
        }

        private void _CheckArgs()
        {
            
        }

        void _OnInvitationAccepted(string code)
        {
            // Forwards the accepted invitation code straight to the GameSparks challenges handler.
            GameSparks.GameSparksService.Instance.gsChallengesHandler.AcceptChallenge(code);
        }

        private void _InitAnalytics()
        {
            // Only a stored consent value of exactly 1 enables analytics. The default 0, or any
            // other value, takes the Disable branch.
            if(FENLEREN.Utils.PlayerPrefsWrapper.GetInt("user_consent", 0) == 1)
            {
                // Maps each analytics handler to its settings dictionary, and the whole map is
                // passed to AnalyticsSystem.Init.
                Dictionary<FENLEREN.Analytics.IAnalyticsHandler, Dictionary<string, string>> analyticsHanders = new Dictionary<FENLEREN.Analytics.IAnalyticsHandler, Dictionary<string, string>>();

                Dictionary<string, string> amazonSettings = new Dictionary<string, string>();
                amazonSettings.Add("identity_pool_id", "YOUR_IDENTITY_POOL_ID");
                amazonSettings.Add("app_id", "YOUR_APP_ID");
                amazonSettings.Add("cognito_region", "us-west-2");
                amazonSettings.Add("analytics_region", "us-east-1");
                analyticsHanders.Add(FENLEREN.Singleton<FENLEREN.Analytics.AmazonAnalyticsHandler>.Instance, amazonSettings);

                // This handler is registered with null settings rather than an empty dictionary.
                analyticsHanders.Add(FENLEREN.Singleton<FENLEREN.Analytics.FacebookAnalyticsHandler>.Instance, null);

                FENLEREN.Analytics.AnalyticsSystem.Instance.Init(analyticsHanders);
            }
            else
            {
                FENLEREN.Analytics.AnalyticsSystem.Instance.Disable();
            }
            
        }
  
        private void _InitFacebook()
        {
            m_Facebook = new Facebook.BattleshipFacebook();
            
            m_Facebook.Init();
        }

        private void Start()
        {
            FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AppLaunched"));
            // The subscription is made once in Start and is never removed.
            FENLEREN.Purchasing.IAPController.Instance.OnPurchaseSucceeded += (FENLEREN.Purchasing.ProductMetadata product, bool isStartupCheck) =>
            {
                // Purchases reported during the startup check are skipped, so restored purchases
                // are not logged as new completions.
                if(!isStartupCheck)
                {
                    // Reports the product ID together with the rank derived from the user's
                    // current star count.
                    FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("PurchaseCompleted")
                        .AddParameter("ContentType", product.GetProductID())
                        .AddParameter("Rank", Ranks.RankSystem.GetRankFromStars(User.stars)));
                }
            };
        }

        [FENLEREN.Debugging.DebugFunction("Save User data")]
        public static void SaveUser()
        {
            FENLEREN.Singleton<AppController>.Instance.User.Save();
        }

        [FENLEREN.Debugging.DebugFunction("Load User data")]
        public static void LoadUser()
        {
            // Reloads the user by running User.Init again, the same call Awake makes.
            FENLEREN.Singleton<AppController>.Instance.User.Init();
        }

        [FENLEREN.Remote.RemoteCommand("Forces save of user data")]
        public static void ForceSaveUser()
        {
            // Same effect as SaveUser, but exposed as a remote command.
            FENLEREN.Singleton<AppController>.Instance.User.Save();
        }

        private void _InitSockets()
        {
            List<FENLEREN.Debugging.ILogHandler> logHandlers = new List<FENLEREN.Debugging.ILogHandler>();

            // Turns off Unity's logger for the whole process, so later Debug.Log calls produce no
            // output.
            Debug.unityLogger.logEnabled = false;
        }

        private void _InitIAPs()
        {
            FENLEREN.Purchasing.IConsumableHandler consumableHandler = new FENLEREN.Purchasing.LocalConsumableHandler();
            consumableHandler = new FENLEREN.Purchasing.GamesparksConsumableHandler();
            // Gives the IAP controller a purchase handler, a consumable handler, the
            // "product_metadata" key and two receipt validators, listed local first.
            FENLEREN.Singleton<FENLEREN.Purchasing.IAPController>.Instance.Init(new FENLEREN.Purchasing.UnityPurchaseHandler(), consumableHandler, "product_metadata", new FENLEREN.Purchasing.IReceiptValidator[] { new FENLEREN.Purchasing.LocalReceiptValidator(), new FENLEREN.Purchasing.GamesparksReceiptValidator() });
        }

        IEnumerator _ShowPurchaseConfirmationPopup(Action<bool> callback)
        {
            // Coroutine that shows a yes/no prompt and reports the answer through the callback.
            UI.MenuSystem.Prompt turnConfirmation = UI.MenuSystem.Popup<UI.MenuSystem.Prompt>.Show(new UI.MenuSystem.PopupArgs("Fake Purchase", "Test Purchase?"), UI.MenuSystem.MenuAnimator.EAnimation.NoOverride) as UI.MenuSystem.Prompt;

            Canvas promptCanvas = turnConfirmation.GetComponent<Canvas>();
            // Raises the prompt's canvas to sorting order 20 so it draws above lower-ordered
            // canvases; a prompt without a Canvas keeps its order.
            if(promptCanvas != null)
            {
                promptCanvas.sortingOrder = 20;
            }
            // Set by either button handler after the callback has run, which ends the polling loop
            // below.
            bool hasResult = false;
            turnConfirmation.onYesCallback = () =>
            {
                callback(true);
                hasResult = true;
            };
            turnConfirmation.onNoCallback = () =>
            {
                callback(false);
                hasResult = true;
            };
            // Polls every 0.1 s, so the coroutine finishes within about 0.1 s after the player
            // answers.
            while (!hasResult)
                yield return new WaitForSeconds(0.1f);
        }
    }
}
