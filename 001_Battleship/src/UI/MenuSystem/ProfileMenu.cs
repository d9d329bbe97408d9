/*
 * Builds the profile screen from the app's current user. Show opens the menu, logs an analytics
 * event and subscribes to the shared Facebook login-changed event. Hide removes that handler
 * before closing, so the two calls are meant to be paired. Setup fills a four-stat header, two
 * icon tables and a Classic-versus-Commanders comparison table, with every count passing through
 * _HandleUnitializedStats. _UpdateHeaderInfo refreshes only the header (login button, badge,
 * names, avatar) from GDPR consent and Facebook login state, and is rerun on login changes and
 * after the Facebook button is used.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;
using FENLEREN.Analytics;
using GameSparks.Api.Responses;
using Battleship.GameSparks;
using FENLEREN.Debugging;
using Battleship.Facebook;


namespace Battleship.UI.MenuSystem
{
    public class ProfileMenu : Menu<ProfileMenu>
    {
        #region Vars

        [Header("Profile Header")]

        [SerializeField]
        private FacebookButton m_FacebookButton;

        [SerializeField]
        private TextMeshProUGUI m_FacebookNameLabel;

        [SerializeField]
        private TextMeshProUGUI m_UsernameLabel;

        [SerializeField]
        private Image m_PlayerAvatar;

        // Left Panel
        [SerializeField]
        private PlayerBadge m_PlayerBadge;

        // Right Panel
        [SerializeField]
        private Transform m_HeaderStatsContainer;

        [SerializeField]
        private OverallTable m_OverallStatsTable;

        [SerializeField]
        private PlayerStatsTable m_GamesPlayedTable, m_GamesWonTable;

        [SerializeField]
        private ScrollRect m_Scrollview;

        [SerializeField]
        private Transform m_LeftNavigation;

        #endregion

        #region Open/Close
        /// <summary>
        /// Each call adds one more subscription to OnFBLoginChanged, since C# events keep duplicate
        /// handlers. A second Show without a Hide between them would make every login change
        /// refresh the header twice.
        /// </summary>
        public static new void Show()
        {
            ProfileMenu.Open();
            AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("ProfileEnter"));

            // The handler comes from the static Instance rather than this, which is the same
            // object Hide later unsubscribes, so removal matches the addition.
            AppController.Instance.facebook.OnFBLoginChanged += Menu<ProfileMenu>.Instance._OnLoginChanged;
        }

        /// <summary>
        /// The name argument is only logged. The refresh goes through _UpdateHeaderInfo instead of
        /// Setup, so the stat tables are not rebuilt and the entry animation does not replay.
        /// </summary>
        private void _OnLoginChanged ( string name )
        {
            M.Log ( "ProfileMenu", "_OnLoginChanged "+name );
            MenuManager.Instance.GetMenu<ProfileMenu> ()._UpdateHeaderInfo ();
        }

        /// <summary>
        /// Turning the Animator off stops it from writing to this object's animated properties any
        /// further.
        /// </summary>
        private void OnSteamResizeDone()
        {
            this.GetComponent<Animator>().enabled = false;
        }

        protected override void Setup()
        {
            var consent = GDPRController.Instance.userConsent;

            // update Header first
            _UpdateHeaderInfo();

            // Header children 0 to 3 get best hit streak, best score, best accuracy and fastest
            // game, in that order. Fastest game uses the lowest stored value because fewer turns
            // is better. Suffixes such as " Hits" and "%" are added after the -1 mapping, so an
            // empty stat shows as "0 Hits".
            User user = AppController.Instance.User;

            /// Header
            { 
                /// score labels
                _SetHeaderStat ( 0, Utils.GetTranslation("Profile/Text7"), _HandleUnitializedStats( user.GetStatHighest(UserStats.EUserStat.BestHitStreak) ) + " Hits" );
                _SetHeaderStat ( 1, Utils.GetTranslation("Profile/Text6"), _HandleUnitializedStats( user.GetStatHighest(UserStats.EUserStat.BestScore) ) );
                _SetHeaderStat ( 2, Utils.GetTranslation("Profile/Text10"), _HandleUnitializedStats( user.GetStatHighest(UserStats.EUserStat.BestAccuracy) ) + "%" );
                _SetHeaderStat ( 3, Utils.GetTranslation("Profile/Text13"), _HandleUnitializedStats( user.GetStatLowest(UserStats.EUserStat.FastestGame) ) + " Turns");
            }


            /// Left Panel
            { 
                // Left-panel rows are all appended to m_GamesPlayedTable. Each row passes false,
                // an icon sprite, and a two-cell array holding a translated label and a value.
                m_GamesPlayedTable.AddEntry ( false,
                    ResourceManager.LoadProfileTexture( "IconVs" ),
                    new string[] { Utils.GetTranslation("Profile/Text14"), _HandleUnitializedStats( user.GetStatTotal(UserStats.EUserStat.GamesPlayed) ) }
                );

                m_GamesPlayedTable.AddEntry ( false,
                    ResourceManager.LoadProfileTexture( "IconVictory" ),
                    new string[] { Utils.GetTranslation("Profile/Text15"), _HandleUnitializedStats( user.GetStatTotal(UserStats.EUserStat.GamesWon) ) }
                );

                m_GamesPlayedTable.AddEntry ( false,
                    ResourceManager.LoadProfileTexture( "IconMedal" ),
                    new string[] { Utils.GetTranslation("Profile/Text4"), _HandleUnitializedStats( user.stars ) }
                );

                m_GamesPlayedTable.AddEntry ( false,
                    ResourceManager.LoadProfileTexture( "IconCheck" ),
                    new string[] { Utils.GetTranslation("Profile/Text3"), _HandleUnitializedStats( user.GetStatTotal(UserStats.EUserStat.MissionsCompleted) ) }
                );
            }

            /// Right Panel
            { 
                // Right-panel rows go to m_GamesWonTable. The peg icons are loaded as grid
                // attachments from "frontend" rather than as profile textures.
                m_GamesWonTable.AddEntry ( false,
                    ResourceManager.LoadGridAttachment("PegRed", "frontend"),
                    new string[] { Utils.GetTranslation("Profile/Text8"), _HandleUnitializedStats( user.GetStatTotal(UserStats.EUserStat.TotalHits) ) }
                );

                m_GamesWonTable.AddEntry ( false,
                    ResourceManager.LoadGridAttachment("PegWhite", "frontend"),
                    new string[] { Utils.GetTranslation("Profile/Text9"), _HandleUnitializedStats( user.GetStatTotal(UserStats.EUserStat.TotalMisses) ) }
                );

                m_GamesWonTable.AddEntry ( false,
                    ResourceManager.LoadProfileTexture( "IconShip" ),
                    new string[] { Utils.GetTranslation("Profile/Text12"), _HandleUnitializedStats( user.GetStatTotal(UserStats.EUserStat.TotalShipsDestroyed) ) }
                );


                // The key of the user's highest GamesPlayed entry names the most-played commander.
                // An empty key falls back to "ENG" for both the thumbnail and the translation
                // term.
                string commander = AppController.Instance.User.GetKeyForHighest(UserStats.EUserStat.GamesPlayed).ToUpper();
                string strKey = string.IsNullOrEmpty(commander) ? "ENG" : commander;

                // For example, a key of "abc" becomes "ABC", and the sprite "ABC_THUMB.png" is
                // requested under Textures/Commanders/ from the commanders_thumbs bundle.
                Sprite spriteTensionLevel = ResourceManager
                    .LoadResource<Sprite>(string.Format("{0}_THUMB", strKey) + ".png", "Textures/Commanders/", "commanders_thumbs", "frontend");

                m_GamesWonTable.AddEntry ( false,
                    spriteTensionLevel,
                    new string[] { Utils.GetTranslation("Profile/Text5"), Utils.GetTranslation("General/Commander/" + (string.IsNullOrEmpty(commander) ? "ENG" : commander)) }
                );
            }

            /// Overall Table
            { 
                // The first row, flagged true, is the column header. Every following row puts the
                // Classic value on the left, the translated label in the middle and the Commanders
                // value on the right, each read from that mode's own stats rather than the
                // combined totals.
                m_OverallStatsTable.AddEntry ( true, new string[] { Utils.GetTranslation("GameModes/Button/ClassicMode"), "VS", Utils.GetTranslation("GameModes/Button/CommandersMode") });

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetHighest( UserStats.EUserStat.BestScore ) ),
                        Utils.GetTranslation("Profile/Text6"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetHighest( UserStats.EUserStat.BestScore ) )  
                    }
                );

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetTotal( UserStats.EUserStat.GamesPlayed ) ),
                        Utils.GetTranslation("Profile/Text14"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetTotal( UserStats.EUserStat.GamesPlayed ) )
                    }
                );

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetTotal( UserStats.EUserStat.GamesWon ) ),
                        Utils.GetTranslation("Profile/Text15"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetTotal( UserStats.EUserStat.GamesWon ) )            
                    }
                );

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetTotal( UserStats.EUserStat.TotalHits ) ),
                        Utils.GetTranslation("Profile/Text8"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetTotal( UserStats.EUserStat.TotalHits ) )
                    }
                );

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetTotal( UserStats.EUserStat.TotalMisses ) ),
                        Utils.GetTranslation("Profile/Text9"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetTotal( UserStats.EUserStat.TotalMisses ) )
                    }
                );

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetHighest( UserStats.EUserStat.BestAccuracy ) ),
                        Utils.GetTranslation("Profile/Text10"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetHighest( UserStats.EUserStat.BestAccuracy ) )
                    }
                );

                m_OverallStatsTable.AddEntry ( false,
                    new string[] {
                        _HandleUnitializedStats( user.GetStats(EGameMode.Classic).GetTotal( UserStats.EUserStat.TotalShipsDestroyed ) ),
                        Utils.GetTranslation("Profile/Text12"),
                        _HandleUnitializedStats( user.GetStats(EGameMode.Commanders).GetTotal( UserStats.EUserStat.TotalShipsDestroyed ) )
                    }
                );
            }

            // The scroll view reference is optional. When it is set, the scroll view uses elastic
            // movement and its scrollbar is detached and hidden.
            if ( m_Scrollview != null )
            { 
                m_Scrollview.movementType = ScrollRect.MovementType.Elastic;
                _ShowScrollbar(false);
            }
        }

        /// <summary>
        /// -1 marks a stat that was never recorded and is displayed as "0". Every other value,
        /// including other negative numbers, is printed unchanged.
        /// </summary>
        private string _HandleUnitializedStats ( int value )
        {
            if ( value == -1 )
                return "0";
            return value.ToString();
        }

        /// Updates the header info so that we can target it explicitly.
        /// Would call Setup (), but then the entire tween animation would play
        private void _UpdateHeaderInfo ()
        {
            var consent = GDPRController.Instance.userConsent;
            // Counts as logged in only if the Facebook wrapper is both initialized and logged in,
            // so a stale login flag on an uninitialized wrapper is ignored.
            var loggedIn = AppController.Instance.facebook.IsInitialized && AppController.Instance.facebook.IsLoggedIn;
            M.Log ( "ProfileMenu", "_UpdateHeaderInfo "+loggedIn );

            
            // Without GDPR consent the Facebook button is hidden, but its login state is still
            // updated so it is correct if it is shown again.
            m_FacebookButton.gameObject.SetActive ( consent );
            m_FacebookButton.SetLoginState ( loggedIn );
            // Left Panel
            {
                m_PlayerBadge.Init ( AppController.Instance.User, false );
            }

            // Nickname vs Facebook ID
            m_UsernameLabel.gameObject.SetActive ( consent && loggedIn );
            // With consent and a login, the Facebook label shows the GameSparks display name, and
            // the username label below it becomes visible with the plain username. Otherwise only
            // the Facebook label is visible, and it shows the username. Both paths pass through
            // StandardizeFBDisplayName.
            string name = (consent && loggedIn) ? GameSparksService.Instance.playerDisplayName : GameSparksService.Instance.playerUserName;
            string playerHardName = GameSparksService.Instance.playerUserName;

            this.m_UsernameLabel.text = playerHardName;

            string fbName = Utils.StandardizeFBDisplayName(name);
            this.m_FacebookNameLabel.text = fbName;
            // The Facebook picture is used only under the same consent-and-login condition.
            // Otherwise the default commander avatar is loaded from the "permanent" set.
            m_PlayerAvatar.sprite = ( consent && loggedIn ) ?
                AppController.Instance.User.picture : ResourceManager.LoadDefaultCommanderAvatarTexture("permanent");
        }

        /// <summary>
        /// The container's child at index must hold at least two TextMeshProUGUI components: the
        /// first receives the label and the second the value. The label is split on spaces and a
        /// line break replaces the space after the middle word.
        /// </summary>
        private void _SetHeaderStat ( int index, string label, string value )
        {
            TextMeshProUGUI[] allTexts = m_HeaderStatsContainer.GetChild(index).GetComponentsInChildren<TextMeshProUGUI>();
            string result = "";
            string[] words = label.Split(' ');
            // Example: "Best Hit Streak" has 3 words, and RoundToInt(1.5) - 1 = 1, so it becomes
            // "Best Hit\nStreak". Two words give index 0, so "Best\nScore". One word gives -1, so
            // no break is added.
            int middleIndex = Mathf.RoundToInt((float)words.Length / 2) - 1;
            for (int i = 0; i < words.Length; i++)
            {
                result += words[i];
                if (i < words.Length - 1)
                    result += (i == middleIndex) ? "\n" : " ";
            }
            allTexts[0].richText = true;
            allTexts[0].text = result;
            allTexts[1].text = value;
        }

        private void _ShowScrollbar ( bool show )
        {
            // Only a direct child named "Scrollbar" is found. If it is absent, the method does
            // nothing for either value of show.
            Transform scrollBar = this.m_Scrollview.transform.Find("Scrollbar");
            if ( scrollBar != null ) 
            {
                // Showing attaches the Scrollbar to the ScrollRect with AutoHide visibility.
                // Hiding detaches it first and then deactivates its object. Setup only ever hides
                // it.
                if ( show )
                {
                    m_Scrollview.verticalScrollbar = scrollBar.GetComponent<Scrollbar>();
                    m_Scrollview.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
                }
                else 
                {
                    m_Scrollview.verticalScrollbar = null;
                    scrollBar.gameObject.SetActive(false);
                }
            }
        }

        public static void Hide()
        {
            // Unsubscribing through Instance before Close removes the same delegate that Show
            // added.
            AppController.Instance.facebook.OnFBLoginChanged -= Menu<ProfileMenu>.Instance._OnLoginChanged;
            ProfileMenu.Close();
        }

        #endregion

        #region Button Handling
        /// <summary>
        /// Does nothing until the Facebook wrapper is initialized.
        /// </summary>
        public void OnFacebookButtonClicked ()
        {
            var fb = AppController.Instance.facebook;
            if ( fb.IsInitialized )
            { 
                if ( !fb.IsLoggedIn )
                {
                    // The button stays disabled while a login is pending, so repeated taps cannot
                    // start overlapping logins. Both the success and failure callbacks re-enable
                    // it, and only success refreshes the header.
                    m_FacebookButton.Button.interactable = false;
                    fb.Login ( 
                        ()=> {
                            _UpdateHeaderInfo();
                            m_FacebookButton.Button.interactable = true;
                        }, 
                        ()=> {
                            m_FacebookButton.Button.interactable = true;
                        }
                    );
                }
                else 
                {
                    // Logout is followed at once by a header refresh. There is no callback, so the
                    // header reflects whatever IsLoggedIn reports right after Logout returns.
                    fb.Logout ();
                    _UpdateHeaderInfo();
                }
            }
        }
        #endregion

    }
}
