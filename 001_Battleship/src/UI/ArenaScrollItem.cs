/*
 * Shows one arena as an entry in a scrolling list, keyed by its arena id string. Init loads the
 * arena's thumbnail. If no thumbnail is found, it loads a fixed fallback thumbnail instead.
 * UpdateState turns the current state flags into the button sprite, the thumbnail tint, the lock
 * icon and a grayscale amount. Grayscale is set through the soft mask that shares the thumbnail's
 * GameObject name.
 */
using FENLEREN;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Descriptor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class ArenaScrollItem : ScrollItem<string>
    {
        public override string GetItemId()
        {
            return m_Item;
        }

        public override void Init(int index, string item, RectTransform mask)
        {
            base.Init(index, item, mask);

            var tex = ResourceManager.LoadArenaTexture(string.Format("BgThumb{0}", item), item, "frontend");
            // A null result from the arena-specific load switches to the fixed fallback name, but
            // the arena id is still passed along with it.
            m_ItemTex.sprite = (tex != null) ? tex : ResourceManager.LoadArenaTexture("BgThumbMontevideo", item, "frontend");
        }

        protected override void SetGrayscale(float amount)
        {
            var maskCount = m_SoftMasks.Length;
            for (int i = 0; i < maskCount; i++)
            {
                // Masks are matched by GameObject name. Only the first mask whose name equals the
                // thumbnail's is changed. If no mask matches, the grayscale amount goes nowhere.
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
                // Any flag combination not listed below leaves the visuals exactly as they were.
                default:
                    return;

                case StateFlags.Default:
                    m_Button.image.sprite = m_DefaultSprite;
                    m_ItemTex.color = Color.white;
                    m_LockIcon.gameObject.SetActive(false);
                    SetGrayscale(0f);
                    break;

                case StateFlags.Selected:
                    m_Button.image.sprite = m_ActiveSprite;
                    // This green tint marks the selected arena. Unselected states reset the tint
                    // to white.
                    m_ItemTex.color = new Color(0.45882353f, 0.7019608f, 0.43529412f, 1f);
                    m_LockIcon.gameObject.SetActive(false);
                    SetGrayscale(0f);
                    break;

                case StateFlags.Locked:
                    m_Button.image.sprite = m_LockedSprite;
                    m_LockIcon.gameObject.SetActive(true);
                    m_ItemTex.color = Color.white;
                    SetGrayscale(1f);
                    break;

                // A selected locked arena keeps the active sprite and green tint and shows the
                // lock icon. Grayscale stays at zero, so it is still drawn in colour.
                case StateFlags.Selected | StateFlags.Locked:
                    m_Button.image.sprite = m_ActiveSprite;
                    m_ItemTex.color = new Color(0.45882353f, 0.7019608f, 0.43529412f, 1f);
                    m_LockIcon.gameObject.SetActive(true);
                    SetGrayscale(0f);
                    break;
            }
        }
    }
}
