/*
 * Defines the shared popup base. Popup wires the confirm and cancel buttons to replaceable actions
 * and fills the title and body from PoupupArgs, while Popup<T> keeps one live instance per popup
 * type. Open creates that instance from the controller's prefab when none exists, queues it with
 * the controller, then applies the arguments and runs Setup. Close asks the controller to remove
 * the instance, which works only while it is at the front of the queue.
 */
using System;
using FENLEREN.Debugging;
using FENLEREN.GDPR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class PoupupArgs
    {
        public string Title;
        public string Body;
    }

    public abstract class Popup<T> : Popup where T : Popup<T>
    {
        /// <summary>
        /// The static is per closed generic type, so each popup class has its own instance. It is
        /// set in Awake and cleared in OnDestroy.
        /// </summary>
        protected static T Instance { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Instance = this as T;
        }

        protected void OnDestroy()
        {
            Instance = null;
        }

        //Open/close
        public static void Open(PoupupArgs args, bool hideCurrent = true)
        {
            // Awake runs during Instantiate for an active prefab, which sets Instance, so the
            // second check fails only when no instance came into being.
            if (Instance == null)
            {
                GDPRPopupController.Instance.CreateInstance<T>();
            }

            if (Instance == null)
            {
                M.LogError("GDPR.Popup", "INSTANCE NULL!!!!");
            }

            GDPRPopupController.Instance.OpenPopup(Instance, hideCurrent);
            // The arguments are assigned before Setup because Setup reads m_Args.
            Instance.m_Args = args;
            Instance.Setup();
        }

        public static void Close()
        {
            if (Instance != null)
            {
                GDPRPopupController.Instance.ClosePopup(Instance);
            }
            else
            {
                M.LogError("GDPR.Popup", "Popup instance is null, failed to close!");
            }
        }

        protected override void Setup()
        {
            base.Setup();
        }

    }

    public abstract class Popup : MonoBehaviour
    {
        /// <summary>
        /// Callers assign these after Show returns; while an action is null, a click only logs.
        /// </summary>
        public Action OnConfirmCallback;
        public Action OnCancelCallback;

        [SerializeField] protected TextMeshProUGUI m_TitleLabel;
        [SerializeField] protected TextMeshProUGUI m_BodyLabel;

        [SerializeField] protected Button m_ConfirmButton;
        [SerializeField] protected Button m_CancelButton;

        [SerializeField] protected Transform m_PopupTransform;

        protected PoupupArgs m_Args;

        protected virtual void Setup()
        {
            if (m_Args != null)
            {
                if (m_TitleLabel != null)
                {
                    // Empty text hides a label instead of showing it blank.
                    if (!string.IsNullOrEmpty(m_Args.Title) && m_TitleLabel != null)
                        m_TitleLabel.text = m_Args.Title;
                    else
                        m_TitleLabel.gameObject.SetActive(false);
                }

                if (m_BodyLabel != null)
                {
                    if (!string.IsNullOrEmpty(m_Args.Body))
                        m_BodyLabel.text = m_Args.Body;
                    else
                        m_BodyLabel.gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Listeners are added, not replaced, so a subclass that needs sole control of a button
        /// must remove them, as GenericGDPRPopup does.
        /// </summary>
        protected virtual void Awake()
        {
            if (m_ConfirmButton != null)
                m_ConfirmButton.onClick.AddListener(_OnConfirmClicked);

            if (m_CancelButton != null)
                m_CancelButton.onClick.AddListener(_OnCancelClicked);
        }

        protected void _OnConfirmClicked()
        {
            M.Log("GDPR.Popup", "Popup confirm");
            if (OnConfirmCallback != null) OnConfirmCallback();
        }

        protected void _OnCancelClicked()
        {
            M.Log("GDPR.Popup", "Popup cancel");
            if (OnCancelCallback != null) OnCancelCallback();
        }
    }

}
