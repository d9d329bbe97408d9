/*
 * Generic tab strip: entries pair a panel with default and selected sprites, and subclasses decide
 * how an entry draws its selection and how its button calls back. Start hands every serialized
 * entry to AddButtonListener. SelectTab then marks one entry selected and every other one not. It
 * also records the current tab and raises OnTabPressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.UI
{
    [Serializable]
    public abstract class TabControlEntry
    {
        [SerializeField]
        protected GameObject m_PanelTransform;
        [SerializeField]
        protected Sprite m_DefaultSprite;
        [SerializeField]
        protected Sprite m_SelectedSprite;
        
        /// <summary>
        /// Not serialized, so a subclass has to assign it before using it.
        /// </summary>
        protected TMPro.TextMeshProUGUI m_ButtonLabel;

        public GameObject PanelTransform
        {
            get
            {
                return m_PanelTransform;
            }
        }

        public abstract void SetSelected(bool isSelected);
    }

    public abstract class TabControl<T> : MonoBehaviour where T : TabControlEntry
    {
        [SerializeField]
        protected List<T> entries;

        public event Action<T> OnTabPressed;

        protected T m_CurrentTab;

        public T CurrentTab { get { return m_CurrentTab; } }

        protected abstract void AddButtonListener(T entry);

        /// <summary>
        /// Only entries present at Start reach AddButtonListener from here; AddEntry does not call
        /// it.
        /// </summary>
        protected virtual void Start()
        {
            foreach (T entry in entries)
            {
                AddButtonListener(entry);
            }
        }

        public void AddEntry(T entry)
        {
            entries.Add(entry);
        }

        /// <summary>
        /// Comparison is by reference. An entry not in the list leaves every tab deselected and
        /// CurrentTab unchanged.
        /// </summary>
        protected void SelectTab(T selectedEntry)
        {
            foreach (T t in entries)
            {
                SetSelected(t, t == selectedEntry);
            }
        }

        protected virtual void SetSelected(T entry, bool isSelected)
        {
            entry.SetSelected(isSelected);

            // OnTabPressed fires on each selection, including re-selecting the tab that is already
            // current.
            if(isSelected)
            {
                m_CurrentTab = entry;
                if(OnTabPressed != null)
                {
                    OnTabPressed(entry);
                }
            }
        }
    }
}
