using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
    public class CommanderShopEntry : ShopEntry<CommanderShopEntry>
    {
        [SerializeField]
        private Image m_CommanderAvatar;

        [SerializeField]
        private TextMeshProUGUI m_CommanderNameLabel;

        private string m_CommanderId;

        public string CommanderId
        {
            get
            {
                return m_CommanderId;
            }
        }

        public override void Init(string id, System.Action<CommanderShopEntry> cb)
        {
            base.Init(id, cb);

            m_CommanderId = m_Id;

            m_CommanderNameLabel.text = Utils.GetTranslation(string.Format("General/Commander/{0}", m_CommanderId.ToUpper()));

            var name = string.Format("{0}_THUMB", m_CommanderId.ToUpper());

            #if UNITY_IOS || UNITY_ANDROID
            name += "_MOBILE";
            #endif

            name += ".png";
            m_CommanderAvatar.sprite = ResourceManager.LoadResource<Sprite>(name, "Textures/Commanders/", "commanders_thumbs", "frontend");

            Refresh();
        }

        protected override void CheckOwned()
        {
            var tmpOwned = true;

            tmpOwned = Utils.CheckIapOwned(string.Format("commander_{0}", m_CommanderId.ToLower()));

            SetOwned(tmpOwned);
        }

        protected override void UpdateState()
        {
            switch (m_State)
            {
                case StateFlags.Default:
                    foreach (var element in m_SelectedElements)
                        element.gameObject.SetActive(false);

                    m_CommanderAvatar.color = Color.white;
                    m_EntryFrame.color = Color.white;
                    m_OwnedLabel.gameObject.SetActive(false);
                    m_Button.image.sprite = m_DefaultSprite;
                    break;

                case StateFlags.Selected:
                    foreach (var element in m_SelectedElements)
                        element.gameObject.SetActive(true);

                    m_CommanderAvatar.color = Color.white;
                    m_EntryFrame.color = Color.white;
                    m_OwnedLabel.gameObject.SetActive(false);
                    m_Button.image.sprite = m_SelectedSprite;
                    break;

                case StateFlags.Owned:
                    foreach (var element in m_SelectedElements)
                        element.gameObject.SetActive(false);

                    m_CommanderAvatar.color = Color.gray;
                    m_EntryFrame.color = Color.gray;
                    m_OwnedLabel.gameObject.SetActive(true);
                    m_Button.image.sprite = m_OwnedSprite;
                    break;

                case StateFlags.Selected | StateFlags.Owned:
                    foreach (var element in m_SelectedElements)
                        element.gameObject.SetActive(true);

                    m_CommanderAvatar.color = Color.gray;
                    m_EntryFrame.color = Color.gray;
                    m_OwnedLabel.gameObject.SetActive(true);
                    m_Button.image.sprite = m_SelectedSprite;
                    break;
            }
        }
    }
}
