/*
 * Describes one deal tab by its button and type. On selection or deselection it updates the
 * button's sprite and interactivity, the label scale, the panel's visibility and the canvas sort
 * order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
    [Serializable]
    public class DealsTabControlEntry : TabControlEntry
    {
        public enum Type
        {
            Packs,
            Bundles
        }

        [SerializeField]
        protected Button m_TabButton;

        [SerializeField]
        private Type m_TabType;

        public Button TabButton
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

        private Canvas m_TabButtonCanvas;

        /// <summary>
        /// The Canvas on the tab button is looked up and cached; without one the call does nothing,
        /// and the lookup is tried again on the next call.
        /// </summary>
        public void SetSortOrder(int order)
        {
            if (m_TabButtonCanvas == null)
            {
                m_TabButtonCanvas = m_TabButton.transform.GetComponent<Canvas>();
            }

            if (m_TabButtonCanvas != null)
                m_TabButtonCanvas.sortingOrder = order;
        }

        public override void SetSelected(bool isSelected)
        {
            // A selected tab cannot be clicked again and shows its panel, while deselected tabs
            // hide theirs.
            m_TabButton.interactable = !isSelected;
            m_PanelTransform.SetActive(isSelected);

            if (m_ButtonLabel == null)
                m_ButtonLabel = m_TabButton.GetComponentInChildren<TextMeshProUGUI>();

            m_ButtonLabel.transform.localScale = isSelected ? Vector3.one * 1.15f : Vector3.one;

            // Sprites are swapped only when assigned; otherwise the button keeps its current
            // image.
            if (m_DefaultSprite != null && !isSelected)
                m_TabButton.image.sprite = m_DefaultSprite;

            if (m_SelectedSprite != null & isSelected)
                m_TabButton.image.sprite = m_SelectedSprite;
        }
    }
}
