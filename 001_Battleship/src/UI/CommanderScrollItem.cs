/*
 * Shows one commander as a scroll list entry, keyed by its commander id. Init finds the child
 * "Check" image used as the equipped marker and loads the "<id>_THUMB.png" thumbnail, falling back
 * to the ENG thumbnail. It locks the entry when its own thumbnail is missing. UpdateState maps the
 * state flags to the button sprite, the lock icon and grayscale. Unlike arena entries there is no
 * tint, and a selected locked commander stays gray.
 */
using FENLEREN;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Descriptor;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class CommanderScrollItem : ScrollItem<string>
    {
        /// <summary>
        /// Child image named "Check", found in Init. SetEquiped needs Init to have run first.
        /// </summary>
        private Image m_CheckIcon;

        public override string GetItemId()
        {
            return m_Item;
        }

        public override void Init(int index, string item, RectTransform mask)
        {
            base.Init(index, item, mask);

            m_CheckIcon = transform.Find("Check").GetComponent<Image>();

            // For the id "ENG" this loads "ENG_THUMB.png" from the commander thumbnails.
            var tex = ResourceManager.LoadResource<Sprite>(string.Format("{0}_THUMB", item) + ".png", "Textures/Commanders/", "commanders_thumbs", "frontend");
            if (m_ItemTex != null)
            {
                m_ItemTex.sprite = (tex != null) ? tex : ResourceManager.LoadCommanderTexture("ENG_THUMB", "ENG", "frontend");
            }

            // A missing thumbnail locks the entry. CommanderScrollView calls SetLocked again right
            // after Init, which replaces this value.
            SetLocked(tex == null);
        }

        public void SetEquiped(bool state)
        {
            m_CheckIcon.gameObject.SetActive(state);
        }

        protected override void SetGrayscale(float amount)
        {
            var maskCount = m_SoftMasks.Length;
            for (int i = 0; i < maskCount; i++)
            {
                // Only the first mask whose name matches the thumbnail's GameObject gets the
                // grayscale amount.
                if (m_SoftMasks[i].gameObject.name.Equals(m_ItemTex.gameObject.name))
                {
                    m_SoftMasks[i].GrayscaleAmount = amount;
                    break;
                }
            }
        }

        protected override void UpdateState()
        {
            switch (m_State)
            {
                // Any flag combination not listed below leaves the visuals unchanged.
                default:
                    return;

                case StateFlags.Default:
                    m_Button.image.sprite = m_DefaultSprite;
                    m_LockIcon.gameObject.SetActive(false);
                    SetGrayscale(0f);
                    break;

                case StateFlags.Selected:
                    m_Button.image.sprite = m_ActiveSprite;
                    m_LockIcon.gameObject.SetActive(false);
                    SetGrayscale(0f);
                    break;

                case StateFlags.Locked:
                    m_Button.image.sprite = m_LockedSprite;
                    m_LockIcon.gameObject.SetActive(true);
                    SetGrayscale(1f);
                    break;

                // A selected locked commander shows the active sprite and the lock icon, and stays
                // fully gray.
                case StateFlags.Selected | StateFlags.Locked:
                    m_Button.image.sprite = m_ActiveSprite;
                    m_LockIcon.gameObject.SetActive(true);
                    SetGrayscale(1f);
                    break;
            }
        }
    }
}
