using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Matchmaking menu.
    /// Handles match finding UI flow.
    /// </summary>
    public class MatchmakingMenu : Menu<MatchmakingMenu>
    {
        /// <summary>
        /// Left null if Show gets no args, so that null is passed on to FleetDeploymentMenu.
        /// </summary>
        MenuArgs m_MenuArgs;

        /// <summary>
        /// Show this instance.
        /// </summary>
        /// <param name="args">Arguments.</param>
        public static void Show(MenuArgs args = null)
        {
            Open(args, MenuAnimator.EAnimation.NoOverride);
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }

        protected override void Setup()
        {
            // Unlike MainMenu, no default is made here; args of any type other than MenuArgs
            // become null.
            m_MenuArgs = m_BaseArgs as MenuArgs;
        }

        public void OnMatchmakingClicked()
        {
            FleetDeploymentMenu.Show(m_MenuArgs);
        }
    }
}
