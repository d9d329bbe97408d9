/*
 * Opens and closes a menu with no arguments and no setup work, using the non-overriding animation
 * both ways.
 */
using UnityEngine;
using TMPro;
using Battleship.Audio;

namespace Battleship.UI.MenuSystem
{
    public class MissionsMenu : Menu<MissionsMenu>
    {
        public static void Show()
        {
            Open(null, MenuAnimator.EAnimation.NoOverride);

        }

        protected override void Setup()
        {
        }

        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }
    }
}
