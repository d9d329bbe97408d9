/*
 * Generic carousel that steps through an array with previous and next buttons and leaves drawing
 * of the current element to subclasses. LoadData must run before the buttons are used; it selects
 * the first element and draws it without animation. Each step updates the current and previous
 * index, refreshes button interactivity and redraws with animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FENLEREN.Debugging;

namespace Battleship.UI
{
	[Serializable]
	public abstract class Carousel<T> : MonoBehaviour
	{
		[SerializeField] protected Button m_PreviousButton;
		[SerializeField] protected Button m_NextButton;

		protected T[] m_Data;
		protected T m_CurrentElement;

		/// <summary>
		/// Index before the latest step; set equal to the current index on load.
		/// </summary>
		protected int m_PreviousIndex;
		protected int m_CurrentIndex;

		public abstract void DrawCurrentElement(bool animate = true);

		protected virtual void Awake()
		{
			if (m_NextButton != null)
			{
				m_NextButton.onClick.AddListener(() =>
				{
					this.OnNextButtonClicked();
				});
			}

			if (m_PreviousButton != null)
			{
				m_PreviousButton.onClick.AddListener(() =>
				{
					this.OnPreviousButtonClicked();
				});
			}

			m_CurrentIndex = m_PreviousIndex = 0;
			m_CurrentElement = default(T);
		}

		private void Update()
		{

		}

		public T CurrentElement()
		{
			return m_CurrentElement;
		}

		public void LoadData(T[] newData)
		{
			// Null or empty input is rejected with a warning, and the previously loaded data stays
			// in place.
			if (newData == null || newData.Length == 0)
			{
				M.LogWarning("UI.Carousel", "Trying to load empty or null data collection.");
				return;
			}

			m_Data = newData;
			m_CurrentIndex = m_PreviousIndex = 0;
			m_CurrentElement = m_Data[m_CurrentIndex];

			this._UpdateButtonState();
			this.DrawCurrentElement(false);
		}

		protected void SetNextButtonState(bool state)
		{
			m_NextButton.interactable = state;
		}

		protected void SetPreviousButtonState(bool state)
		{
			m_PreviousButton.interactable = state;
		}

		private void OnNextButtonClicked()
		{
			// Stops at the last element instead of wrapping around.
			if (m_CurrentIndex == m_Data.Length - 1)
				return;

			m_PreviousIndex = m_CurrentIndex;
			++m_CurrentIndex;
			m_CurrentElement = m_Data[m_CurrentIndex];

			this._UpdateButtonState();
			this.DrawCurrentElement(true);
		}

		public void OnPreviousButtonClicked()
		{
			if (m_CurrentIndex == 0)
				return;

			m_PreviousIndex = m_CurrentIndex;
			--m_CurrentIndex;
			m_CurrentElement = m_Data[m_CurrentIndex];

			this._UpdateButtonState();
			this.DrawCurrentElement(true);
		}

		private void _UpdateButtonState()
		{
			// With three elements at index 0, next is enabled and previous disabled; at index 2 it
			// is the reverse.
			this.SetNextButtonState(m_CurrentIndex < m_Data.Length - 1);
			this.SetPreviousButtonState(m_CurrentIndex > 0);
		}
	}
}
