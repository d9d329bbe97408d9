/*
 * Scene component for one tutorial lesson. It registers with FTUEController while enabled. When
 * the controller asks it to Show, it spawns its popup prefab, passes in localized title and
 * description terms, can place the popup over a locator, and briefly locks the popup's button.
 * Dismiss forwards to the spawned screen, which destroys itself and reports back to the
 * controller. If the trigger flag is set, Start asks the controller to trigger this lesson's own
 * id, which shows it only if that id is not yet marked as seen.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using TMPro;
using Battleship.Audio;

namespace Battleship.FTUE
{
	public class FTUELesson : MonoBehaviour
	{
		[SerializeField]
		private EFTUEIds m_FTUEId;
		public EFTUEIds Id { get {return m_FTUEId; } set { m_FTUEId = value; } }
        [SerializeField]
        private GameObject m_Prefab;
		[SerializeField]
        private bool m_TriggerWhenGameObjectActivated;
        [SerializeField]
        private Transform m_PopupParent;
        [SerializeField]
        private Transform m_Locator;
        [SerializeField]
        private Transform m_FocusObject;
		[SerializeField]
		private string m_FTUEDismissInputAction = "";

		public FTUEScreen FTUEScreen { get { return m_FTUEScreen; } }

        private GameObject m_Popup;
		private FTUEScreen m_FTUEScreen;

        void Start()
        {
			if (m_TriggerWhenGameObjectActivated)
			{
				FTUEController.Instance.TriggerLesson(m_FTUEId);
			}
		}

        private void OnEnable()
        {
            // Registered while enabled, as OnDisable removes it.
            FTUEController.Instance.SetAvailable(this);
        }

        private void OnDisable()
        {
            // The null check lets OnDisable run even when no controller instance exists.
            if (FTUEController.Instance != null)
            {
                FTUEController.Instance.SetUnavailable(this);
            }
        }

        private void OnDestroy()
        {
            
        }

		private string _GetFTUETerm()
		{
			string txt = "";
			string desc = "FTUE/"+ m_FTUEId.ToString() +  "/Description";
			if (LocalizationManager.GetTermsList().Contains(txt + desc))
			{
				return txt + desc;
			}
			else
			{
				return desc;
			}
		}

        public void Dismiss()
        {
			// m_Popup compares equal to null once the screen has destroyed its own object, so a
			// dismiss after that does nothing.
			if (m_Popup != null)
				m_Popup.GetComponent<FTUEScreen>().OnDismiss();
            
        }

        public void Show()
        {
			// Stops a second popup from spawning while one is alive; once the screen destroys
			// itself, Unity's null comparison lets Show run again.
			if (m_Popup != null)
				return;
			
			m_Popup = MonoBehaviour.Instantiate(m_Prefab, m_PopupParent);
			m_FTUEScreen = m_Popup.GetComponent<FTUEScreen>();
            Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker, true);
            string titleTerm = "FTUE/" + m_FTUEId.ToString();
			string description= _GetFTUETerm();
			// Init runs here, right after instantiation, so the screen's Start runs later and sees
			// the focus clone that Init created.
			m_FTUEScreen.Init(m_FTUEId, titleTerm, description, m_FocusObject);
			if (m_Locator != null)
			{
				// Converts the locator's world position into the local space of the screen's
				// parent, so the panel's local position puts it over the locator.
				Vector2 transformedPos = m_Locator.position;
				RectTransform ft = m_Popup.GetComponent<FTUEScreen>().Screen;
				Vector2 v = ft.parent.InverseTransformPoint(transformedPos);
				ft.transform.localPosition = v;
			}
			Utils.AnimatePopup(m_Popup, 0.35f);
            StartCoroutine(_EnableButtonCoroutine());
		}

		private IEnumerator _EnableButtonCoroutine()
		{
			// Keeps the button unclickable for one second, then pulses it to 1.2x, 0.9x and back
			// to 1x at 0.1 s per step, and finally selects it in the EventSystem.
			Button b = m_FTUEScreen.Button;
			if (b != null)
			{
				b.interactable = false;
				yield return new WaitForSeconds(1);
				b.interactable = true;
                LeanTween.scale(b.gameObject, Vector3.one * 1.2f, 0.1f).setOnComplete(() =>
                {
                    _BounceBackPopupButton(b);
                });
            }
		}

		// Update is called once per frame
		void Update()
		{
        }


        private void _BounceBackPopupButton(Button button)
        {
            LeanTween.scale(button.gameObject, Vector3.one * 0.9f, 0.1f)
                .setOnComplete(() => {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
                    LeanTween.scale(button.gameObject, Vector3.one * 1f, 0.1f);
                });
        }
    }
}
