/*
 * Title screen where the player picks a game mode; the mode is written into the menu arguments,
 * and the same arguments go on to the main menu.
 */
using Battleship.Data;
using FENLEREN;
using UnityEngine;
using FENLEREN.AssetBundles;
using UnityEngine.UI;
using Logger = FENLEREN.Debugging.M;

namespace Battleship.UI.MenuSystem
{
    public class TitleMenu : Menu<TitleMenu>
    {
        private MenuArgs m_MenuArgs;

        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        protected override void Setup()
        {
            // Falls back to fresh defaults when no MenuArgs were given, so the mode handlers have
            // an object to write to.
            m_MenuArgs = m_BaseArgs as MenuArgs ?? new MenuArgs();
        }

        public static void Hide()
        {
            Close();
        }

        public void OnClassicModeSelected()
        {
            m_MenuArgs.SelectedGameMode = EGameMode.Classic;
            MainMenu.Show(m_MenuArgs);
        }

        public void OnCommanderModeSelected()
        {
            m_MenuArgs.SelectedGameMode = EGameMode.Commanders;
            MainMenu.Show(m_MenuArgs);
        }
    }
}
