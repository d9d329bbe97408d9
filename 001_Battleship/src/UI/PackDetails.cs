/*
 * Fills the pack sub-panel from the pack's item list, read as commander and arena pairs with one
 * pair per slot. The discount badge is hidden once the entry is owned. Recalculate re-runs the
 * layout of every grid preview.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using Battleship.UI.Elements;

namespace Battleship.UI
{
    [Serializable]
    public class PackDetails
    {
        [SerializeField]
        private Transform m_Container;

        [SerializeField]
        private BundleInfo[] m_BundleInfo;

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
            var bundles = Utils.GetBundleItems(entry.Id);

            if (bundles != null)
            {
                // Grid preview 2 is set to the classic grid, while the pairs fill previews upward
                // from 0.
                m_DiscountLabel.text = "30%";
                m_GridPreviews[2].transform.GetComponent<Image>().sprite = ResourceManager.LoadShopTexture("ThumbGridClassic");

                // Index i steps by two and k is the slot: with four items, i = 0 and 2 give k = 0
                // and 1. Items 0 and 1 fill slot 0, and items 2 and 3 fill slot 1.
                for (int i = 0; i < bundles.Length; i+=2)
                {
                    var k = Mathf.FloorToInt(i / 2.0f);
                    // The text after the first underscore names the commander and is upper-cased
                    // for the texture keys.
                    var comp = bundles[i].Split('_')[1].ToUpper();

                    m_BundleInfo[k].CommanderAvatar.sprite = ResourceManager.LoadCommanderBaseTexture(string.Format("{0}_BASE", comp), comp, "frontend");

                    var arena = bundles[i + 1].Split('_')[1];

                    m_BundleInfo[k].ArenaBg.sprite = ResourceManager.LoadArenaBackgroundTexture(arena, arena, "frontend");

                    m_GridPreviews[k].transform.GetComponent<Image>().sprite = ResourceManager.LoadShopTexture(string.Format("ThumbGrid{0}", arena));
                }
            }
        }

        public void Recalculate()
        {
            for (int i = 0; i < m_GridPreviews.Length; i++)
            {
                m_GridPreviews[i].Layout();
            }
        }

        public void Show(bool state)
        {
            Container.gameObject.SetActive(state);
        }
    }
}
