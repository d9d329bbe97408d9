/*
 * Shows one player slot: a name label, a connected or disconnected icon, and ready checkmark
 * elements. SetPlayerInfo with null shows a translated waiting text at half opacity and the
 * disconnected sprite. Non-null info shows the display name at full opacity and the connected
 * sprite. SetPlayerReadyState stores the ready flag and shows or hides the ready elements.
 */
using UnityEngine;
using UnityEngine.Events;
using FENLEREN;
using TMPro;
using UnityEngine.UI;
using Battleship.Data;

namespace Battleship.UI
{
    public class PlayerConnectedController : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI m_PlayerNameLabel;
        [SerializeField]
        GameObject m_PlayerReadyElements;
        [SerializeField]
        Image m_ReadyCheckmark;
        [SerializeField]
        Image m_ConnectedStatusImage;
        [SerializeField]
        Sprite m_ConnectedSprite;
        [SerializeField]
        Sprite m_DisconnectedSprite;

        OpponentInfo m_Info;

        bool m_Ready;
        public bool Ready { get { return m_Ready; } }

        Sprite m_Checkmark;

        void Awake()
        {
            // The checkmark sprite is loaded once, when the object wakes, and assigned to the
            // ready image.
            if (m_Checkmark == null)
                m_Checkmark = ResourceManager.LoadResource<Sprite>("IconCheck.png", "Textures/Profile/", "profile_icons", "frontend");

            m_ReadyCheckmark.sprite = m_Checkmark;
        }

        public void SetPlayerInfo(OpponentInfo oppInfo = null)
        {
            m_Info = oppInfo;

            _UpdateVisualState();

            // Each call also reloads the profile check icon into the ready elements' child named
            // "Check".
            m_PlayerReadyElements.transform.Find("Check").GetComponent<Image>().sprite = ResourceManager.LoadProfileTexture("IconCheck");
        }

        public void SetPlayerReadyState(bool state, bool claimHost)
        {
            m_Ready = state;
            // Hiding the ready elements is the only visual effect of a false state.
            m_PlayerReadyElements.gameObject.SetActive(m_Ready);
        }

        private void _UpdateVisualState()
        {
            if (m_PlayerNameLabel)
            {
                m_PlayerNameLabel.text = (m_Info != null) ? m_Info.DisplayName : Utils.GetTranslation("CompanionAPP/Text/HostConnectWait", false);
                // An alpha of 0.5 dims the label while the slot is waiting for a player.
                m_PlayerNameLabel.color = new Color(1f, 1f, 1f, (m_Info != null) ? 1f : 0.5f);
            }

            // The icon follows the same null test as the label.
            if (m_ConnectedStatusImage) { m_ConnectedStatusImage.sprite = (m_Info != null) ? m_ConnectedSprite : m_DisconnectedSprite; }
        }
    }
}
