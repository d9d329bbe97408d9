/*
 * Fills the single-bundle sub-panel from the bundle's item list. The first item names a commander
 * and the second an arena, and together they pick the avatar, the background and the grid
 * thumbnails. The discount badge is hidden once the entry is owned.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using Battleship.UI.Elements;

namespace Battleship.UI
{
    [Serializable]
    public class BundleDetails
    {
        [SerializeField]
        private Transform m_Container;

        [SerializeField]
        private BundleInfo m_BundleInfo;

        [SerializeField]
        private TextMeshProUGUI m_DiscountLabel;

        [SerializeField]
        private GridPreview[] m_GridPreviews;

        public Transform Container
        {
            get
            {
                return m_Container;
            }
        }

        public void UpdateDetails(BestDealsShopEntry entry)
        {
            m_DiscountLabel.transform.parent.gameObject.SetActive(!entry.IsOwned);
            // When no items are found, the images and the label keep whatever the previous entry
            // set.
            var bundles = Utils.GetBundleItems(entry.Id);

            if (bundles != null)
            {
                m_DiscountLabel.text = "20%";

                // The part after the first underscore is taken, so an item such as "commander_abc"
                // gives "ABC".
                var comp = bundles[0].Split('_')[1].ToUpper();

                m_BundleInfo.CommanderAvatar.sprite = ResourceManager.LoadCommanderBaseTexture(string.Format("{0}_BASE", comp), comp, "frontend");

                var arena = bundles[1].Split('_')[1];

                m_BundleInfo.ArenaBg.sprite = ResourceManager.LoadArenaBackgroundTexture(arena, arena, "frontend");

                // Preview 1 gets the classic grid and preview 0 the arena's grid.
                m_GridPreviews[1].transform.GetComponent<Image>().sprite = ResourceManager.LoadShopTexture("ThumbGridClassic");
                m_GridPreviews[0].transform.GetComponent<Image>().sprite = ResourceManager.LoadShopTexture(string.Format("ThumbGrid{0}", arena));
            }
        }

        public void Show(bool state)
        {
            Container.gameObject.SetActive(state);
        }
    }
}
