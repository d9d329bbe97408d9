/*
 * Non-generic base for menus that holds the settings used when showing and hiding a screen:
 * transition animations, click shield, persistence and stacking. It also holds references to the
 * components those settings act on. Subclasses supply Setup and OnBackPressed, and m_BaseArgs and
 * m_IsSetup are state they share.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	public abstract class Menu : MonoBehaviour
	{
		[Header("Transition Settings")]
		[Tooltip("Enable/Disable user input while a screen transition is playing")]
		public bool clickShieldDuringTransition = true;

		[Header("Animation Components")]
		public CanvasGroup	 	 canvasGroup;
		public RectTransform	 contentRectTransform;
		public GraphicRaycaster  graphicRaycaster;

		[Tooltip("Transition animation to play when showing")]
		public MenuAnimator.EAnimation showAnimation;
		[Tooltip("Transition animation to play when hiding")]
		public MenuAnimator.EAnimation hideAnimation;

		[Header("Menu Persistence")]
		[Tooltip("Destroy the Game Object when menu is closed (reduces memory usage)")]
		public bool DestroyWhenClosed = true;	
		
		[Tooltip("Disable menus that are under this one in the stack")]
		public bool DisableMenusUnderneath = true;

		[HideInInspector] public bool isReadyToShow = false;

		protected bool  m_IsSetup = false;
		protected Args  m_BaseArgs = null;

		public abstract void OnBackPressed();
		protected abstract void Setup();

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the Editor. It fills the
		/// references from this object and needs a child named Content, or GetComponent is called
		/// on null.
		/// </summary>
		protected virtual void Reset()
		{
			canvasGroup 			= GetComponent<CanvasGroup>();
			contentRectTransform 	= transform.Find("Content").GetComponent<RectTransform>();
			graphicRaycaster 		= GetComponent<GraphicRaycaster>();
		}

		public virtual void Reopen() {}
		public virtual void Unload() {}
 
		public void ToggleInput(bool v)
		{
			canvasGroup.interactable = v;
		}
	}
}
