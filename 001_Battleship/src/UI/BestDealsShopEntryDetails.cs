/*
 * Fills the best-deals detail panel for one selected deal entry and forwards purchase presses to
 * the in-app purchase controller. UpdateDetails must run before OnPuchaseButtonPressed, because
 * the press reads the entry stored here. Title and description come from translation keys built
 * from the entry id. One of three sub-panels is shown according to the deal type. The price button
 * switches between a localized price and an owned state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using FENLEREN;
using FENLEREN.Purchasing;
using Battleship.Data.Descriptor;

namespace Battleship.UI
{
    public class BestDealsShopEntryDetails : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_BundleNameLabel;

        [SerializeField]
        private TextMeshProUGUI m_BundleDescriptionLabel;

        [SerializeField]
        private TextMeshProUGUI m_SavingsLabel;

        [SerializeField]
        private Button m_PurchaseButton;

        [SerializeField]
        private BundleDetails m_BundleDetails;

        [SerializeField]
        private PackDetails m_PackDetails;

        [SerializeField]
        private FeaturedDetails m_FeaturedDetails;

        private BestDealsShopEntry m_Entry;

        public void UpdateDetails(BestDealsShopEntry entry)
        {
            m_Entry = entry;

            m_BundleNameLabel.text = Utils.GetTranslation(string.Format("Shop/Text/{0}Title", m_Entry.Id));

            var txt = Utils.GetTranslation(string.Format("Shop/Text/{0}Description", m_Entry.Id));
            // Pack descriptions put each "+"-joined part on its own line, so "A+B" becomes "A", a
            // line break, then "+B".
            if(entry.BundleType == BestDealsShopEntry.Type.Pack)
            {
                txt = txt.Replace("+", "\n+");
            }

            m_BundleDescriptionLabel.text = txt;

            // All three sub-panels are hidden first so that only the one matching the type stays
            // visible; a type outside the switch leaves all of them hidden.
            m_PackDetails.Show(false);
            m_BundleDetails.Show(false);
            m_FeaturedDetails.Show(false);

            switch(entry.BundleType)
            {
                case BestDealsShopEntry.Type.Bundle:
                    m_BundleDetails.Show(true);
                    m_BundleDetails.UpdateDetails(entry);
                    break;

                case BestDealsShopEntry.Type.Pack:
                    m_PackDetails.Show(true);
                    m_PackDetails.UpdateDetails(entry);
                    break;

                case BestDealsShopEntry.Type.Featured:
                    m_FeaturedDetails.Show(true);
                    m_FeaturedDetails.UpdateDetails(entry);
                    break;
            }

            // The metadata is looked up even for owned entries, where its price string goes
            // unused.
            var pData = IAPController.Instance.GetProductMetadata(entry.Id);

            var priceLabel = m_PurchaseButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            priceLabel.text = entry.IsOwned ? Utils.GetTranslation("Shop/Button/Owned") : IAPController.Instance.GetLocalizedPriceString(pData);

            // The same label is reused across entries, so owned entries get a fixed highlight
            // color and 1.2 scale, and unowned ones are reset to white at normal scale.
            priceLabel.color = entry.IsOwned ? (Color32)new Color32(134, 239, 84, 255) : (Color32)new Color32(255, 255, 255, 255);
            priceLabel.transform.localScale = entry.IsOwned ? Vector3.one * 1.2f : Vector3.one;

            m_PurchaseButton.interactable = !entry.IsOwned;
        }

        public void OnPuchaseButtonPressed()
        {
            IAPController.Instance.Purchase(m_Entry.Id);
        }
    }

    /// <summary>
    /// Adds no members to BestDealsShopEntry.
    /// </summary>
    public class BundleShopEntry : BestDealsShopEntry
    {
        
    }
}
