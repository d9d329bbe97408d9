/*
 * Fills a scrolling list of friend entries and reports which one is clicked. Setup shows a loading
 * icon and hides the body label. The first CreateEntry call or SetNoFriendsAvailable removes the
 * icon, and SetNoFriendsAvailable also shows a no-friends message. Each entry's click is forwarded
 * to the public OnFriendEntryClicked delegate.
 */
using Battleship.UI.MenuSystem;
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;


namespace Battleship.UI.MenuSystem
{
	// Display the list of friends that can be invited
	public class FriendsListPopup : Popup<FriendsListPopup>
	{
        public delegate void FriendEntryClicked(string s);

        /// <summary>
        /// A public delegate field, so assigning it with = replaces earlier handlers; while it is
        /// null, clicks are ignored.
        /// </summary>
        public FriendEntryClicked OnFriendEntryClicked;

        [SerializeField] private ScrollRect            m_FriendScrollView;
		[SerializeField] private FBFriendEntry         m_FBFriendEntryPrefab;
		[SerializeField] private LoadingIcon		   m_LoadingIconPrefab;
		[SerializeField] private Image				   m_IconImage;
		[SerializeField] private Sprite				   m_SteamIcon;
		[SerializeField] private Sprite				   m_FBIcon;
		private LoadingIcon							   m_LoadingIcon;


		// Show the loading icon and platform icon while the list is filled.
		protected override void Setup()
		{
			base.Setup();
			// Reuses an existing icon, so showing the popup again does not add a second one.
			if (m_LoadingIcon == null)
			{
				m_LoadingIcon = Instantiate(m_LoadingIconPrefab, m_PopupTransform);
				m_LoadingIcon.transform.localPosition = Vector3.zero;
			}
			
			m_IconImage.sprite = m_FBIcon;
			m_IconImage.SetNativeSize();
			m_BodyLabel.gameObject.SetActive(false);
		}

        private void _OnFriendEntryClicked(string n)
        {
	        if(OnFriendEntryClicked != null)
	        {
				OnFriendEntryClicked(n);
	        }
        }

        public void SetNoFriendsAvailable()
        {
            if(m_LoadingIcon != null)
            {
            	Destroy(m_LoadingIcon.gameObject);
            	m_LoadingIcon = null;
            }

            m_BodyLabel.text = Utils.GetTranslation("Invite Friends/Text/NoFriendsAvailable");
            m_BodyLabel.gameObject.SetActive(true);
        }

        public void CreateEntry(string id, string name, Sprite avatar, bool wasInvited = false)
        {
	        // Each entry gets its id and the click forwarder; the icon goes with the first entry,
	        // and later calls find it null.
	        Instantiate(m_FBFriendEntryPrefab, m_FriendScrollView.content).Init(id, name, avatar, _OnFriendEntryClicked, wasInvited);

            if(m_LoadingIcon != null)
            {
                Destroy(m_LoadingIcon.gameObject);
                m_LoadingIcon = null;
            }
        }
		// Auto populated our variables
		protected override void Reset()
		{
			base.Reset();
			// Runs after the base Reset and looks up the Popup child again.
			m_PopupTransform = contentRectTransform.Find("Popup");
		}
    }
}
