/*
 * Attaches to a Button and, on each click, marks the button as pressed, invokes the serialized
 * success event and clears the authentication-running flag. The listener is added in Awake and
 * removed in OnDestroy, which also destroys any spawned loading icon.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Battleship.Data.Descriptor;

namespace Battleship.UI
{
	/// <summary>
	/// RequireComponent ensures the Button fetched in Awake exists.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class GameModeButtonController : MonoBehaviour
	{
		[SerializeField] private UnityEvent m_SuccessCallback;
		[SerializeField] private Transform m_LoadingIconPosition;
		[SerializeField] private LoadingIcon m_LoadingIconPrefab;

		private LoadingIcon m_LoadingIcon;
		private Button m_Button;
		private Coroutine m_GameSparkAuthenticate;
		private bool m_ButtonPressed;
		private bool m_AuthenticationProcedureRunning;
		public bool m_requireNintendoAuthenicationCheck = false;

		private FENLEREN.UI.MessageBox m_Prompt;

		private void Awake()
		{
			m_Button = this.GetComponent<Button>();
			m_Button.onClick.AddListener(ButtonClicked);
		}

		private void OnDisable()
		{
		}

		private void OnDestroy()
		{
			if (m_LoadingIcon != null)
				Destroy(m_LoadingIcon.gameObject);
			m_Button.onClick.RemoveListener(ButtonClicked);
		}

		private void ButtonClicked()
		{
			m_ButtonPressed = true;
			InvokeSuccessCallback();
		}

		private void InvokeSuccessCallback()
		{
			if (m_SuccessCallback != null)
				m_SuccessCallback.Invoke();

			m_AuthenticationProcedureRunning = false;
		}
	}
}
