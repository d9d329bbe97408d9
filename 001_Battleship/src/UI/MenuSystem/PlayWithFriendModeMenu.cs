/*
 * Lets the player choose between playing a friend online and local multiplayer; each choice
 * records the variation in the shared MenuArgs and opens the next menu. Both buttons are disabled
 * on a press so a second press opens nothing more, and OnEnable turns them back on whenever the
 * menu becomes active again.
 */
#region

using Battleship.Data;
using Battleship.GameSparks;
using Facebook.Unity;
using GameSparks.Api.Requests;
using GameSparks.Core;
using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Battleship.UI.MenuSystem
{
    public class PlayWithFriendModeMenu : Menu<PlayWithFriendModeMenu>
    {
        [Header("PlayWithFriendModeMenu")]
        [SerializeField] private Button m_OnlinePlayButton;
        [SerializeField] private Button m_LocalPlayButton;
        private MenuArgs m_MenuArgs;

        public static void Show(MenuArgs args)
        {
            Open(args, MenuAnimator.EAnimation.NoOverride);
        }

        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _SetButtonState(true);
        }

        private void _SetButtonState(bool state)
        {
            m_OnlinePlayButton.interactable = state;
            m_LocalPlayButton.interactable = state;
        }

        public void OnOnlinePressed()
        {
            _SetButtonState(false);
            m_MenuArgs.SelectedVariation = EVariation.InviteFriend;
            InviteFriendMenu.Show(m_MenuArgs);
        }

        public void OnLocalMultiplayerPressed()
        {
            _SetButtonState(false);
            m_MenuArgs.SelectedVariation = EVariation.LocalMultiplayer;
            // Only the local path sets the client type.
            m_MenuArgs.ClientType = EClientType.LocalMultiplayerClient;
            // The join menu opens with a default LMParams value.
            CompanionAppJoinLMLobbyMenu.LMParams parms = default(CompanionAppJoinLMLobbyMenu.LMParams);
            CompanionAppJoinLMLobbyMenu.Show(m_MenuArgs, parms);
        }
    }
}
