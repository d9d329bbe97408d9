/*
 * A selectable grid-type button that shows a label and a grid preview for either the classic board
 * or an arena. Init binds the type and callback, resets the state flags and finds or adds a
 * GridPreview. Until Init has run, the preview and state methods return at once. SetSelected and
 * SetDisabled change bit flags that UpdateState turns into a sprite and interactivity. Hovering
 * enlarges an unselected item slightly.
 */
using System;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class GridSelectionItem : MonoBehaviour, IControlState, IPointerEnterHandler, IPointerExitHandler
	{
		#region INNER_CLASSES
		/// <summary>
		/// Selected and Disabled can be set together, giving 3. SelectedAndDisabled is a separate
		/// bit with value 4.
		/// </summary>
		[Flags]
		public enum StateFlags
		{
			None = 0,
			Selected = 1,
			Disabled = 2,
			SelectedAndDisabled = 4,
		}
		#endregion

		#region PUBLIC_VARS
		public string GridType
		{
			get
			{
				return m_GridType;
			}
		} 

		public string CurrentArena
		{ 
			get
			{
				// Returns an empty string until an arena descriptor has been loaded.
				if(m_ArenaDesc == null)
				{
					return "";
				}

				return m_ArenaDesc.id;
			}
		}


		public Button button
		{
			get
			{
				return m_Button;
			}
		}

		#endregion

		#region PRIVATE_VARS
		[SerializeField]
		private TextMeshProUGUI m_TypeLabel;

		[SerializeField]
		private Sprite m_ActiveSprite;

		[SerializeField]
		private Sprite m_DefaultSprite;

		[SerializeField]
		private Sprite m_DisabledSprite;

		private Button m_Button;
		private Action<string> m_TypeSelectedCallback;

		private string m_GridType;
		private StateFlags m_State;
		private GridPreview m_GridPreview;

		private ArenaDesc m_ArenaDesc;

		private bool m_Init;
		#endregion

		#region MONOBEHAVIOR_METHODS
		private void Awake()
		{
			m_Button = GetComponent<Button>();
			m_Button.onClick.AddListener(_OnTypeSelected);
		}

		private bool isMouseOver = false;
		#endregion

		#region PUBLIC_METHODS
		public void Init(string type, Action<string> buttonCb)
		{
			// If Awake has not run yet, m_Button is still null, so Init fetches the Button and
			// attaches the listener itself.
			if(m_Button == null)
			{
				m_Button = GetComponent<Button>();
				m_Button.onClick.AddListener(_OnTypeSelected);
			}

			m_GridType = type;
			m_TypeSelectedCallback = buttonCb;

			// Reset state.
			m_State = StateFlags.None;
			// m_Init is still false here, so UpdateState returns early. The reset sprite is
			// applied only on the next flag change.
			this.UpdateState();

			// Setup preview.
			Transform gridPreview = this.transform.Find("GridPreview");
			// A direct child named "GridPreview" is required; without it Find returns null and
			// GetComponent throws.
			m_GridPreview = gridPreview.GetComponent<GridPreview>();
			if(m_GridPreview == null)
			{
				m_GridPreview = gridPreview.gameObject.AddComponent<GridPreview>();
			}
			m_GridPreview.m_ButtonColours = true;

			m_Init = true;
		}

		public void UpdateArenaDetails(string arenaId)
		{
			if(!m_Init)
			{
				return;
			}

			// The classic type loads the "Classic" arena once and keeps it whatever arenaId is
			// passed, and its label always reads 10x10.
			if(m_GridType == "classic")
			{
				if(m_ArenaDesc == null)
				{ 
					m_ArenaDesc = DataStore.LoadArenaDesc("Classic");
				}

				m_TypeLabel.text = string.Format("{0}\n<size=35>{1}x{2}</size>", Utils.GetTranslation("ArenaSelection/Button/Classic", false), 10, 10);

				m_GridPreview.Init(m_ArenaDesc);
			}
			else
			{
				// Other types reload on every call, and the label uses the arena bounds: w 12 and
				// h 8 give "12x8".
				m_ArenaDesc = DataStore.LoadArenaDesc(arenaId);

				m_TypeLabel.text = string.Format("{0}\n<size=35>{1}x{2}</size>", Utils.GetTranslation("ArenaSelection/Button/Enhanced", false), m_ArenaDesc.bounds.w, m_ArenaDesc.bounds.h);
				m_GridPreview.Init(m_ArenaDesc);
			}
		}

		public void RedrawGrid()
		{
			if(!m_Init)
			{
				return;
			}

			if(m_ArenaDesc != null)
			{
				m_GridPreview.Init(m_ArenaDesc);
			}
		}

		public void SetGridPreviewButtonColor(bool enabled, bool refresh = false)
		{
			if(!m_Init)
			{
				return;
			}

			m_GridPreview.m_ButtonColours = enabled;

			// The & on two bools evaluates both sides but gives the same result as &&.
			if(m_ArenaDesc != null & refresh)
			{
				m_GridPreview.Init(m_ArenaDesc);
			}
		}

		private void _OnTypeSelected()
		{
			if(m_TypeSelectedCallback != null)
				m_TypeSelectedCallback(m_GridType);
			// Clicking also drops the hover enlargement.
			this.ResetScale();
		}

		public void SetSelected(bool selected)
		{ 
			if(selected)
			{
				this.SetFlag((int)StateFlags.Selected);
			}
			else 
			{
				this.UnsetFlag((int)StateFlags.Selected);
			}
		}

		public void SetDisabled(bool disabled)
		{
			if(disabled)
			{
				this.SetFlag((int)StateFlags.Disabled);
			}
			else
			{ 
				this.UnsetFlag((int)StateFlags.Disabled);
			}
		}

		private void UpdateState()
		{
			if(!m_Init)
			{
				return;
			}

			// A state that includes the 4 bit matches no case and leaves the sprite and
			// interactivity unchanged.
			switch(m_State)
			{ 
				case StateFlags.None:
					if(m_Button != null)
					{
						m_Button.image.sprite = m_DefaultSprite;
						m_Button.interactable = true;
					}
					
					break;

				case StateFlags.Selected:
					if(m_Button != null)
					{ 
						m_Button.image.sprite = m_ActiveSprite;
						m_Button.interactable = true;
					}
					
					break;

				case StateFlags.Disabled:
				case StateFlags.Selected | StateFlags.Disabled:
					if(m_Button != null)
					{ 
						m_Button.image.sprite = m_DisabledSprite;
						m_Button.interactable = false;
					}
					
					break;
			}
		}

		/// <summary>
		/// The argument is cast straight to StateFlags, so it must be a flag value such as 1 or 2,
		/// as SetSelected and SetDisabled pass it.
		/// </summary>
		public void SetFlag(int enumIndex)
		{
			StateFlags flag = (StateFlags)enumIndex;
			m_State = m_State | flag;

			this.UpdateState();
		}

		public void UnsetFlag(int enumIndex)
		{
			StateFlags flag = (StateFlags)enumIndex;
			m_State = m_State & ~flag;

			this.UpdateState();
		}
		#endregion
		
		#region IPointerEnterHandler
		public void OnPointerEnter (UnityEngine.EventSystems.PointerEventData eventData)
		{
			isMouseOver = true;
			// Only an item without the Selected bit grows, to 1.025 times its size.
			if((m_State & StateFlags.Selected) != StateFlags.Selected)
			{
				transform.localScale = Vector3.one * 1.025f ;
			}
		}
		#endregion
		
		#region IPointerExitHandler
		public void OnPointerExit (UnityEngine.EventSystems.PointerEventData eventData)
		{
			isMouseOver = false;
			ResetScale();
		}

		public void ResetScale()
		{
			transform.localScale = Vector3.one;
		}
		#endregion

		void Update ()
		{
			// A left mouse press while hovered restores normal scale.
			if(Input.GetMouseButtonDown(0) && isMouseOver)
			{
				transform.localScale = Vector3.one;
			}
		}

	}
}
