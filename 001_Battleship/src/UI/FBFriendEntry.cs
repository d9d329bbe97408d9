/*
 * One row in a friend invite list. Awake hooks the child Button to _OnEntryClicked. Init fills the
 * avatar, the name (shortened through StandardizeFBDisplayName with 15) and the translated "Sent"
 * or "Invite" button text. A click passes the row's id to the callback given to Init, and
 * OnDestroy drops the callback and all button listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class FBFriendEntry : MonoBehaviour
	{
		[SerializeField]
		private Image m_Avatar;

		[SerializeField]
		private TextMeshProUGUI m_NameLabel;

		private System.Action<string> m_OnEntryClicked;
		private Button m_InviteButton;
		private string m_Id;
		private bool m_WasInvited;

		#region MONOBEHAVIOUR_METHODS
		private void Awake()
		{ 
			m_InviteButton = GetComponentInChildren<Button>();
			// The listener is attached before Init, but until Init stores a callback a click does
			// nothing.
			m_InviteButton.onClick.AddListener(_OnEntryClicked);
		}
		#endregion

		#region PUBLIC_METHODS
		public void Init(string id, string name, Sprite avatar, System.Action<string> cb, bool wasInvited = false)
		{
			m_Id = id;
			m_Avatar.sprite = avatar;
			m_NameLabel.text = Utils.StandardizeFBDisplayName(name, 15);
			m_OnEntryClicked = cb;
			m_WasInvited = wasInvited;

			_Setup();
		}
		#endregion

		#region PRIVATE_METHODS

		private void _Setup()
		{
			m_InviteButton.GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation(string.Format("Invite Friends/Button/{0}", m_WasInvited ? "Sent" : "Invite"), false);
		}
		private void _OnEntryClicked()
		{
			if(m_OnEntryClicked != null)
			{
				m_OnEntryClicked(m_Id);
			}
		}

		private void OnDestroy()
		{
			m_OnEntryClicked = null;
			m_InviteButton.onClick.RemoveAllListeners();
			m_InviteButton = null;
		}
		#endregion
	}
}
