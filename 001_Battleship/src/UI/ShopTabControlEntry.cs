/*
 * Describes one main shop tab by its non-rectangular button, its type and the panel it shows. It
 * updates them when the tab is selected or deselected.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Battleship.UI
{
    [System.Serializable]
    public class ShopTabControlEntry : TabControlEntry
    {
        public enum Type
        {
            Deals,
            Commanders,
            Arenas
        }

        [SerializeField]
        protected NonRectangularButton m_TabButton;

        [SerializeField]
        private Type m_TabType;

        private ShopPanel m_ShopPanel;

        public NonRectangularButton TabButton
        {
            get
            {
                return m_TabButton;
            }
        }

        public Type TabType
        {
            get
            {
                return m_TabType;
            }
        }

        /// <summary>
        /// The ShopPanel component is fetched from the panel transform on first use and cached. If
        /// none is found it returns null, and the fetch is tried again on the next read.
        /// </summary>
        public ShopPanel ShopPanel
        {
            get
            {
                if(m_ShopPanel == null)
                {
                    m_ShopPanel = PanelTransform.GetComponent<ShopPanel>();
                }

                return m_ShopPanel;
            }
        }

        public override void SetSelected(bool isSelected)
        {
            m_TabButton.interactable = !isSelected;
            m_PanelTransform.SetActive(isSelected);

            if (m_ButtonLabel == null)
                m_ButtonLabel = m_TabButton.GetComponentInChildren<TextMeshProUGUI>();

            m_ButtonLabel.transform.localScale = isSelected ? Vector3.one * 1.15f : Vector3.one;

            // Sprites are applied through the button's target image, and only when assigned.
            if (m_DefaultSprite != null && !isSelected)
                m_TabButton.targetImage.sprite = m_DefaultSprite;

            if (m_SelectedSprite != null & isSelected)
                m_TabButton.targetImage.sprite = m_SelectedSprite;
        }
    }
}
