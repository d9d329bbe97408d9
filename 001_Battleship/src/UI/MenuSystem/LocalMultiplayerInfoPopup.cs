/*
 * Shows the local multiplayer info popup with a don't-show-again toggle that is saved on dismiss.
 */
using FENLEREN;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	public class LocalMultiplayerInfoPopup : Popup<LocalMultiplayerInfoPopup>
	{
		[SerializeField] private UnityEngine.UI.Toggle m_DontShowAgainToggle;
		[SerializeField] private Image m_Logo;

		private Sprite m_Checkmark;

		protected override void Awake()
		{
			base.Awake();
            if(m_Checkmark == null)
            {
                // The checkmark sprite is loaded once and placed on the toggle's graphic.
                m_Checkmark = ResourceManager.LoadResource<Sprite>("IconCheck.png", "Textures/Profile/", "profile_icons", "frontend");
            }
			m_DontShowAgainToggle.graphic.GetComponent<Image>().sprite = m_Checkmark;
			if(m_DismissButton != null)
			{
				// Added after the base hide listener, so a dismiss hides first, then stores 0
				// under show_localmultiplayer_popup if the toggle is on.
				m_DismissButton.onClick.AddListener(_CheckDontShowAgain);
			}
		}

		private void _LoadLogo()
		{
		}

		private void _CheckDontShowAgain()
		{
			if( m_DontShowAgainToggle && m_DontShowAgainToggle.isOn)
			{
				PlayerPrefsWrapper.SetInt("show_localmultiplayer_popup", 0);
			}	
		}
	}
}
