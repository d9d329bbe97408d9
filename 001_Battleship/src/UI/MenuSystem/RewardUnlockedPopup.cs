/*
 * Announces an unlocked commander or arena. ShowPopup plays a sound and takes the name that
 * follows the unlockable id's prefix. It loads the matching textures, translates the button text
 * and message, shows the popup and then applies the images. An arena shows only a background.
 */
using UnityEngine.UI;
using Battleship.Progression;
using Battleship.Audio;
using I2.Loc;

namespace Battleship.UI.MenuSystem
{
    public class RewardUnlockedPopup : Popup<RewardUnlockedPopup>
    {
        [UnityEngine.SerializeField]
        Image m_BackgroundImage;
        [UnityEngine.SerializeField]
        Image m_InnerImage;

        public static RewardUnlockedPopup ShowPopup(UnlockableMetadata unlockable)
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);

            UnityEngine.Sprite background = null;
            UnityEngine.Sprite inner = null;
            string switchButtonText = "Switch/Text/UnlockArena";
            string termName = "General/Arena/";
            // Second underscore-separated part of the id: "commander_x" gives "x" and "a_b_c"
            // gives "b"; an id with no underscore throws.
            string FileName = unlockable.GetUnlockableId().Split('_')[1];

   
            // Only a commander_ prefix picks commander assets and text; any other id is treated as
            // an arena.
            if (unlockable.GetUnlockableId().StartsWith("commander_"))
            {
                switchButtonText = "Switch/Text/UnlockCommander";
                termName = "General/Commander/";
                // Commanders load a base and a background texture, named from FileName with _BASE
                // and _BACKGROUND suffixes.
                inner = ResourceManager.LoadCommanderBaseTexture(string.Format("{0}_BASE", FileName), FileName, "ingame");
                background = ResourceManager.LoadCommanderBackgroundTexture(string.Format("{0}_BACKGROUND", FileName),  FileName, "ingame");
            }
            else
            {
                // Arenas load only a background, so inner stays null.
                background = ResourceManager.LoadArenaBackgroundTexture(FileName, FileName, "ingame");
            }
            // Gives for example "General/Commander/x" or "General/Arena/x".
            termName += FileName;
            string buttonTextLocalized = LocalizationManager.GetTermTranslation(switchButtonText);
            string popupMessageLocalized = LocalizationManager.GetTermTranslation(termName);
            RewardUnlockedPopup popup = Popup<RewardUnlockedPopup>.Show(new PopupArgs(buttonTextLocalized, popupMessageLocalized)) as RewardUnlockedPopup;
            // Images are set after Show, on the instance it returns.
            popup._SetImages(background, inner);
            return popup;
        }

        private void _SetImages(UnityEngine.Sprite background, UnityEngine.Sprite inner)
        {
            m_InnerImage.sprite = inner;
            m_BackgroundImage.sprite = background;
            // Hidden when there is no inner sprite, since an enabled Image without one draws a
            // plain rectangle.
            m_InnerImage.enabled= (inner != null);
        }
    }
}
