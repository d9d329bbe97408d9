/*
 * Fills an ability panel with the ability's icon and its translated name. The icon file is
 * "IconPlayer" or "IconOpponent" plus the ability id, chosen by pIdx. It is read from that
 * ability's icon bundle.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class SpecialAbilityInfo : MonoBehaviour {

        [SerializeField] TextMeshProUGUI m_SpecialAbilityLabel;
        [SerializeField] Image m_SpecialAbilityImage;

        public void SetAbilityInfo(Data.Descriptor.AbilityDesc ability, int pIdx)
        {
            // pIdx 0 selects the player icon and any other value the opponent one: id "Torpedo"
            // with pIdx 1 loads "IconOpponentTorpedo.png" from bundle "abilities_icons_torpedo".
            m_SpecialAbilityImage.sprite = ResourceManager.LoadAbilityTexture(string.Format("Icon{0}{1}", pIdx == 0 ? "Player" : "Opponent", ability.id), ability.id, "ingame");
            m_SpecialAbilityLabel.text = Utils.GetTranslation("General/Ability/" + ability.name);
        }
    }
}
