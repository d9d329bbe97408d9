using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Battleship.UI
{
    public abstract class ShopEntry<T> : MonoBehaviour, IShopItem, IControlState, ISelectHandler, IDeselectHandler where T : ShopEntry<T>
    {
        [SerializeField]
        protected Image m_EntryFrame;

        [SerializeField]
        protected TextMeshProUGUI m_OwnedLabel;

        [SerializeField]
        protected Button m_Button;

        [SerializeField]
        protected Sprite m_DefaultSprite;

        [SerializeField]
        protected Sprite m_SelectedSprite;

        [SerializeField]
        protected Transform[] m_SelectedElements;

        [SerializeField]
        protected Sprite m_OwnedSprite;

        protected string m_Id;
        protected StateFlags m_State;

        protected bool m_Selected;

        protected Action<T> m_OnEntryClickedCallback;

        public string Id
        {
            get
            {
                return m_Id;
            }
        }

        public bool IsOwned
        {
            get
            {
                return (m_State & ShopEntry<T>.StateFlags.Owned) == ShopEntry<T>.StateFlags.Owned;
            }
        }

        protected abstract void UpdateState();
        protected abstract void CheckOwned();

        [Flags]
        public enum StateFlags
        {
            Default = 0,
            Selected = 1,
            Owned = 2,
            SelectedAndOwned = 4
        }

        public virtual void Init(string id, Action<T> cb)
        {
            m_Id = id;

            if (m_Button != null)
            {
                m_Button.onClick.RemoveAllListeners();
                m_Button.onClick.AddListener(_OnEntryClicked);
            }

            m_OnEntryClickedCallback = cb;

            m_OwnedLabel.text = Utils.GetTranslation("Shop/Button/Owned");
        }

        private void OnEnable()
        {
            #if UNITY_STANDALONE
            SteamAdvanced.SteamAdvancedController.OnResizeDone += OnSteamResizeDone;
            #endif
        }

        private void OnDisable()
        {
            #if UNITY_STANDALONE
            SteamAdvanced.SteamAdvancedController.OnResizeDone -= OnSteamResizeDone;
            #endif
        }

        private void OnSteamResizeDone()
        {
            GetComponent<Animator>().enabled = false;
        }

        protected void OnDestroy()
        {
            m_Id = null;
            m_OnEntryClickedCallback = null;
            m_Button.onClick.RemoveAllListeners();
        }

        public void OnEntryPressed()
        {
            _OnEntryClicked();
        }

        protected virtual void _OnEntryClicked()
        {
            if (m_OnEntryClickedCallback != null)
            {
                m_OnEntryClickedCallback((T)this as T);
            }
        }

        public void Refresh()
        {
            CheckOwned();
            UpdateState();
        }

        public void SetSelected(bool state)
        {
            if (state)
                SetFlag((int)StateFlags.Selected);
            else
                UnsetFlag((int)StateFlags.Selected);
        }

        public void SetOwned(bool state)
        {
            if (state)
                SetFlag((int)StateFlags.Owned);
            else
                UnsetFlag((int)StateFlags.Owned);
        }

        public void SetFlag(int enumIndex)
        {
            StateFlags flags = (StateFlags)enumIndex;
            m_State |= flags;

            UpdateState();
        }

        public void UnsetFlag(int enumIndex)
        {
            StateFlags flags = (StateFlags)enumIndex;
            m_State &= ~flags;

            UpdateState();
        }

        public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            transform.localScale = Vector3.one * 1.015f;
        }

        public void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            transform.localScale = Vector3.one;
        }
    }
}
