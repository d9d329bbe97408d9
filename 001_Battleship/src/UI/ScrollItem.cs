/*
 * Provides a base for items in a scrolling list that hold a payload of type T and a selected or
 * locked state kept as bit flags. Init records the index, payload and mask, and reads the size
 * from the LayoutElement. It also finds the Thumb, Button and Lock children and all soft masks,
 * then passes the mask to those masks. Every flag change through SetSelected, SetLocked or the
 * IControlState methods calls the subclass's UpdateState so it can redraw.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Data;

namespace Battleship.UI
{
    public interface IScrollItem : IControlState
    {

    }

    // generic scroll item
    public abstract class ScrollItem<T> : MonoBehaviour, IScrollItem, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Bits combine, e.g. Selected | Locked is 3, and clearing Selected leaves 2.
        /// </summary>
        [Flags]
        public enum StateFlags
        {
            Default = 0, // 0000 normal state
            Selected = 1 << 0, // 0001 the current item is selected 
            Locked = 1 << 1, // 0010 the current item is locked 
        }

        [SerializeField]
        protected Sprite m_ActiveSprite;

        [SerializeField]
        protected Sprite m_DefaultSprite;

        [SerializeField]
        protected Sprite m_LockedSprite;

        /// <summary>
        /// Starts at Default; within this class it changes only through SetFlag and UnsetFlag.
        /// </summary>
        protected StateFlags m_State;

        /// <summary>
        /// Null until Init, which is why the mask update checks for it.
        /// </summary>
        protected SoftMaskScript[] m_SoftMasks;

        protected T m_Item;
        protected Button m_Button;
        protected Image m_ItemTex;
        protected Image m_LockIcon;

        private LayoutElement m_LayoutElement;
        private RectTransform m_MaskArea;
        private Vector2 m_Size;
        private int m_Index;
        private bool isMouseOver = false;

        public T Item
        {
            get { return m_Item; }
            set { m_Item = value; }
        }

        public Vector2 Size
        {
            get { return m_Size; }
            // Setting Size writes straight into the LayoutElement, so Init must have found that
            // component first.
            set
            {
                m_Size = value;
                _UpdateSize();
            }
        }

        public RectTransform MaskArea
        {
            get { return m_MaskArea; }
            // A new mask area is pushed to every soft mask found during Init.
            set
            {
                m_MaskArea = value;
                _UpdateElementsMask();
            }
        }

        public Button Button
        {
            get { return m_Button; }
        }

        public Image Thumbnail
        {
            get { return m_ItemTex; }
        }

        public bool Selected
        {
            get { return (m_State & StateFlags.Selected) !=0; }
        }

        public bool Locked
        {
            get { return (m_State & StateFlags.Locked) != 0; }
        }

        public int Index
        {
            get { return m_Index; }
        }

        public virtual void Init(int index, T item, RectTransform mask)
        {
            m_Index = index;
            m_Item = item;
            // Stored before the masks are collected; the later _UpdateElementsMask call applies
            // it.
            m_MaskArea = mask;

            // Auto acquire object references
            m_LayoutElement = GetComponent<LayoutElement>();

            // The initial size comes from the prefab's preferred width and height rather than from
            // its rect.
            m_Size = new Vector2(
                m_LayoutElement.preferredWidth,
                m_LayoutElement.preferredHeight);

            // The children Thumb, Button and Lock must exist; Find returns null otherwise, and the
            // GetComponent call then throws.
            m_ItemTex = transform.Find("Thumb").GetComponent<Image>();
            m_Button = transform.Find("Button").GetComponent<Button>();
            m_LockIcon = transform.Find("Lock").GetComponent<Image>();
            // Passing true also gathers masks on inactive children.
            m_SoftMasks = transform.GetComponentsInChildren<SoftMaskScript>(true);

            _UpdateElementsMask();

            if (m_Button != null)
            {
                m_Button.onClick.AddListener(ResetVisualState);
            }

            ResetVisualState();
        }

        public void SetIndex(int index)
        {
            m_Index = index;
        }

        public void SetSelected(bool state)
        {
            if (state)
            {
                SetFlag((int) StateFlags.Selected);
            }
            else
            {
                UnsetFlag((int)StateFlags.Selected);
            }
        }

        public void SetLocked(bool state)
        {
            if (state)
            {
                SetFlag((int)StateFlags.Locked);
            }
            else
            {
                UnsetFlag((int)StateFlags.Locked);
            }
        }

        private void _UpdateSize()
        {
            // Auto adjust size
            m_LayoutElement.preferredWidth = m_Size.x;
            m_LayoutElement.preferredHeight = m_Size.y;
        }

        private void _UpdateElementsMask()
        {
            if (m_SoftMasks != null)
            {
                foreach (var mask in m_SoftMasks) mask.MaskArea = m_MaskArea;
            }
        }

        public abstract string GetItemId();

        protected abstract void UpdateState();
     
        protected abstract void SetGrayscale(float amount);

        #region IControlState
        /// <summary>
        /// Takes an int to fit the IControlState interface; the value is cast to StateFlags and
        /// ORed in, so setting a bit that is already set changes nothing but still calls
        /// UpdateState.
        /// </summary>
        public void SetFlag(int enumIndex)
        {
            var flag = (StateFlags) enumIndex;
            m_State = m_State | flag;

            UpdateState();
        }

        public void UnsetFlag(int enumIndex)
        {
            var flag = (StateFlags) enumIndex;
            // AND with the complement clears only that bit, e.g. clearing Selected from 3 gives 2.
            m_State = m_State & ~flag;

            UpdateState();
        }
        #endregion

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && isMouseOver)
            {
                transform.localScale = Vector3.one;
            }
        }
        // mouse event handlers
        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        public void ResetVisualState()
        {
        }
    }
}
