using Battleship.Audio;
using FENLEREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	// Popup menu. All our popup menus should be derived from this class
	public class Popup<T> : Menu<T> where T : Menu<T>
	{
		public delegate void DismissDelegate();
		public DismissDelegate OnPopupDismissed;

		// General Attributes ------------------------------------------
		protected PopupArgs  m_PopupArgs;              // Popup argument specific for our version
		// Popups Tweakable --------------------------------------------
		[SerializeField] protected Transform m_PopupTransform;             // Transform used for aligning popup
		[SerializeField] protected TextMeshProUGUI m_HeaderLabel;          // Reference our header label in popup
		[SerializeField] protected TextMeshProUGUI m_BodyLabel;            // Reference our body label in popup
		[SerializeField] protected Button    m_DismissButton;           // General dismiss button reference in popup, default delegate is close menu
		
		// A transform that is independent of any animation loaded into the _popup_ container.
		public Transform PopupTransform
		{
			get{ return m_PopupTransform; }
		}

		// Dismiss button will call our Hide function
		protected override void Awake()
		{
			base.Awake();
			if(m_DismissButton != null)
			{
				// Hide runs before the callback, so a callback can open another popup without it
				// being closed straight after.
				m_DismissButton.onClick.AddListener(() => {
					Hide();
					if(OnPopupDismissed != null)
					{
						OnPopupDismissed();
					}
				});
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Dropping the handlers keeps them from outliving this popup.
			OnPopupDismissed = null;
		}

		/// <summary>
		/// Plays the ticker sound, opens this menu type with the given args, then animates it over
		/// 0.35 seconds. Returns the instance so callers can attach handlers.
		/// </summary>
		public static Popup<T> Show(Args args, MenuAnimator.EAnimation a = MenuAnimator.EAnimation.NoOverride)
		{
			AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);
			Popup<T>.Open(args , a, true );
			Popup<T> p = Popup<T>.Instance as Popup<T>;
			Utils.AnimatePopup(p.gameObject,0.35f);
			return p;
		}
		// Setup our popup here depending on the args, if this is a stock popup then no worries
		// if this is a custom popup then we need to do work in here
		protected override void Setup()
		{
			// Popup hold some extra data so make sure we cast correctly
			m_PopupArgs = m_BaseArgs as PopupArgs;
			// Args that are not PopupArgs leave the header and body as authored.
			if(m_PopupArgs != null)
			{
				m_HeaderLabel.text = m_PopupArgs.header;
				m_BodyLabel.text = m_PopupArgs.body;
			}
		}
		
		// Close our menu
		public static void Hide(MenuAnimator.EAnimation a = MenuAnimator.EAnimation.NoOverride)
		{
			Popup<T>.Close(a);
		}

		// Auto populated our variables
		protected override void Reset()
		{
			base.Reset();
			// Runs in the editor. It expects children named "Popup", "Header" and "Body". If
			// "Popup" is missing, Find returns null and the next two lines throw.
			m_PopupTransform = contentRectTransform.Find("Popup");
			m_HeaderLabel = m_PopupTransform.Find("Header").GetComponent<TextMeshProUGUI>();
			m_BodyLabel = m_PopupTransform.Find("Body").GetComponent<TextMeshProUGUI>();
		}
	}

	/// <summary>
	/// Generic simple menu example
	/// </summary>
	public abstract class SimpleMenu<T> : Menu<T> where T : SimpleMenu<T>
	{
		// Open our menu
		public static void Show(MenuAnimator.EAnimation a = MenuAnimator.EAnimation.NoOverride)
		{
			// Simple menus take no args.
			Open(null, a, false);
		}
		
		// Close our menu
		public static void Hide(MenuAnimator.EAnimation a = MenuAnimator.EAnimation.NoOverride)
		{
			Close(a);
		}
	}
}
