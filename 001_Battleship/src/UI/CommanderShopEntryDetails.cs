/*
 * Fills the commander detail panel for a selected commander entry and sends purchase presses for
 * it. Textures and translation keys use the upper-cased commander id. The store product id is
 * "commander_" plus the lower-cased id, so id "Abc" gives product "commander_abc". The fleet
 * descriptor loaded for the commander feeds both the fleet preview and the special ability shown.
 * UpdateDetails must run first, because the purchase press reads the stored entry.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using FENLEREN;
using FENLEREN.Purchasing;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.UI.Elements;

namespace Battleship.UI
{
    public class CommanderShopEntryDetails : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_CommanderName;

        [SerializeField]
        private TextMeshProUGUI m_AbilityName;

        [SerializeField]
        private TextMeshProUGUI m_AbilityDescription;

        [SerializeField]
        private Image m_CommanderAvatar;

        [SerializeField]
        private Image m_AbilityIcon;

        [SerializeField]
        private Image m_CommanderFleetBg;

        [SerializeField]
        private Transform m_FleetContainer;

        [SerializeField]
        private FleetPreview m_FleetPreview;

        [SerializeField]
        private Button m_PurchaseButton;

        private CommanderShopEntry m_Entry;

        public void UpdateDetails(CommanderShopEntry entry)
        {
            m_Entry = entry;
            m_CommanderName.text = Utils.GetTranslation(string.Format("General/Commander/{0}", m_Entry.CommanderId.ToUpper()));
            m_CommanderAvatar.sprite = ResourceManager.LoadCommanderBaseTexture(string.Format("{0}_BASE", entry.CommanderId.ToUpper()), entry.CommanderId, "frontend");
            m_CommanderFleetBg.sprite = ResourceManager.LoadCommanderBackgroundTexture(string.Format("{0}_BACKGROUND", entry.CommanderId.ToUpper()), entry.CommanderId, "frontend");

            var fleetDescriptor = DataStore.LoadFleetDesc(entry.CommanderId);
            // The ability's id picks its icon, and its name picks the translation key.
            var ability = Utils.GetSpecialAbilityFromFleetDescriptor(fleetDescriptor);

            m_FleetPreview.Init(fleetDescriptor);

            m_AbilityIcon.sprite = ResourceManager.LoadAbilityTexture(string.Format("IconPlayer{0}", ability.id), ability.id, "frontend");
            m_AbilityName.text = Utils.GetTranslation(string.Format("General/Ability/{0}", ability.name));
            m_AbilityDescription.text = Utils.GetSpecialAbilityDescription(ability, "CommanderSelection");

            var pData = IAPController.Instance.GetProductMetadata(string.Format("commander_{0}", entry.CommanderId.ToLower()));

            var priceLabel = m_PurchaseButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            // Owned commanders show the translated owned text instead of a price, with a fixed
            // highlight color and 1.2 scale. The button is then made non-interactable, so it
            // cannot be pressed for that commander.
            priceLabel.text = entry.IsOwned ? Utils.GetTranslation("Shop/Button/Owned") : IAPController.Instance.GetLocalizedPriceString(pData);

            priceLabel.color = entry.IsOwned ? (Color32)new Color32(134, 239, 84, 255) : (Color32)new Color32(255, 255, 255, 255);
            priceLabel.transform.localScale = entry.IsOwned ? Vector3.one * 1.2f : Vector3.one;

            m_PurchaseButton.interactable = !entry.IsOwned;
        }

        public void OnPuchaseButtonPressed()
        {
            // Builds the same product id that was used for the price lookup.
            IAPController.Instance.Purchase(string.Format("commander_{0}", m_Entry.CommanderId.ToLower()));
        }
    }
}
