/*
 * Abstract base for horizontal lists of selectable entries. It holds the items, the current and
 * previous selection, and an OnItemClicked event. It maps an item index to a 0–1 horizontal scroll
 * position, either jumping there or tweening there with LeanTween. Subclasses build the items in
 * Init and supply SetSelectedItem and Sort.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
    public abstract class NavbarScrollView<T> : ScrollRect
        where T : IScrollItem
    {
        protected T m_PrevItem;
        protected T m_CurrentItem;
        protected T[] m_ScrollItems;
        /// <summary>
        /// Tween still running, cancelled before a new one starts so two tweens never drive the
        /// position at once.
        /// </summary>
        private LTDescr m_ScrollTween;

        public event Action<T> OnItemClicked;
        public T CurrentScrollItem { get { return m_CurrentItem; } }
        public T[] Items { get { return m_ScrollItems; } }

        public abstract void Init(object prefab, System.Collections.IEnumerable collection, int start, bool isLmSelection = false);

        /// <summary>
        /// Both selections are cleared first, so the same-item check in _OnItemClicked cannot skip
        /// the selection. The index then selects its item silently.
        /// </summary>
        public void SetSelectedIndex(int index, bool instant = false)
        {
            if (m_PrevItem != null) m_PrevItem.SetSelected(false);
            if (m_CurrentItem != null) m_CurrentItem.SetSelected(false);

            m_PrevItem = m_CurrentItem = default(T);
            ScrollToItemIndex(index, instant);

            _OnItemClicked(m_ScrollItems[index], false, false);
        }

        public abstract void SetSelectedItem(T item);

        public abstract void Sort();

        /// <summary>
        /// Linear search by Equals that returns −1 when the item is absent.
        /// </summary>
        private int _GetItemIndex(T item)
        {
            var count = m_ScrollItems.Length;
            for (int i = 0; i < count; i++)
            {
                if (m_ScrollItems[i].Equals(item))
                    return i;
            }

            return -1;
        }

        protected virtual void _OnItemClicked(T item, bool forceUpdate = false, bool playSound = true)
        {
            if (OnItemClicked != null) OnItemClicked(item);
        }

        private void _StartScroll(float start, float end, float duration = 0.25f)
        {
            if (m_ScrollTween != null)
                LeanTween.cancel(m_ScrollTween.id);

            m_ScrollTween = LeanTween.value(gameObject, (f) =>
            {
                // SmoothStep eases in and out, so f = 0.5 lands halfway between start and end.
                horizontalNormalizedPosition = Mathf.SmoothStep(start, end, f);
            }, 0f, 1f, duration);
        }

        public virtual void ScrollToItemIndex(int index, bool instant = false)
        {
            if (instant)
            {
                // Maps the index onto 0 to 1, for example 2 of 5 items gives 2/4 = 0.5; a single
                // item maps to 0.
                horizontalNormalizedPosition = (float)index / (float)Mathf.Max(1, m_ScrollItems.Length - 1);
                return;
            }

            var scrollFrom = horizontalNormalizedPosition;
            // Same mapping as the instant case. For example, moving to index 3 of 4 items tweens
            // toward 1.
            var scrollTo = (float)index / (float)Mathf.Max(1, m_ScrollItems.Length - 1);

            _StartScroll(scrollFrom, scrollTo);
        }

        public virtual void Unload()
        {
            // Only clears the selection. Subclasses destroy the objects themselves.
            m_CurrentItem = m_PrevItem = default(T);
        }

        /// <summary>
        /// Adds an empty layout element so that a layout group on the parent reserves the given
        /// width and height.
        /// </summary>
        protected GameObject CreateSpacer(Vector2 size, Transform parent = null)
        {
            var go = new GameObject("Spacer");

            go.AddComponent<RectTransform>();
            var layout = go.AddComponent<LayoutElement>();
            layout.preferredHeight = size.y;
            layout.preferredWidth = size.x;

            // With a null parent the spacer stays at the scene root.
            go.transform.SetParent(parent);

            return go;
        }
    }
}
