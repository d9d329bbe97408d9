/*
 * Shows the lost-connection popup with a 15-second countdown that ends by disconnecting and
 * returning to the main menu. StartTimer runs the countdown on CoroutineExecutor and stores its
 * handle in a static field, which IsShowing reports. StopTimer, _ExitToMenu and every redraw
 * through _Setup stop it. Timeout, Success and Failure set a state and hide the popup at once. The
 * dismiss button exits to the menu and raises OnCancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battleship.UI.MenuSystem;
using FENLEREN;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	// Shown when the connection to the game is lost
	public class DisconnectPopup : Popup<DisconnectPopup>
	{	
		// A delegate that may be set during level setup to show custom options on finish.
		public event Action OnCancel;

		public enum ActivityState{
			Waiting,
			Running,
			FinishedSuccess,
			FinishedError
		}

		// Local attributes
		private ActivityState 		m_ActivityState;
        [SerializeField] private LoadingIcon  m_LoadingIconPrefab;
        [SerializeField] private Transform m_LoadingIconContainer;
        private LoadingIcon			m_LoadingIconInstance;
        [SerializeField] private Button       m_RetryButton;
        private string	       		m_StateString;
		public int ActivityTimeout = 10;
		/// <summary>
		/// Static, so the handle is shared across instances and outlives any one popup.
		/// </summary>
		private static Coroutine m_DCRoutine;

		// General Lifecycle
		protected override void Awake()
		{
			base.Awake();
			// The default Waiting state shows this stored text when _Setup runs just below.
			m_StateString = String.Format("{0}\n{1}", Utils.GetTranslation("PopUp/Text/LostConnection"), Utils.GetTranslation("PopUp/Text/Reconnect"));
			_Setup();
			// Added after the base Popup listener, so a dismiss first hides the popup and raises
			// OnPopupDismissed, then disconnects and raises OnCancel.
			m_DismissButton.onClick.AddListener(() => { _Cancel(); });
			m_RetryButton.onClick.AddListener(() => { _Retry(); });
		}

	    protected override void OnDisable()
	    {
		    base.OnDisable();
	    }

	    // Cancel our activity before it is finished
		private void _Cancel()
		{
			_ExitToMenu();
			if(OnCancel != null)
			{
				OnCancel();
			}
		}

		private void _Retry()
		{
		}

		private void _ExitToMenu()
		{
			// Stopping the countdown first keeps it from later reaching its own _ExitToMenu.
			StopTimer();
			GameController.Instance.DisconnectFromGame();
			MenuManager.Instance.ResetToMainMenu();
		}

		public void UpdateBody(string txt)
		{
			m_BodyLabel.text = txt;
		}

		private void UpdateButtonText(string retryButtonText, string dismissButtonText)
		{
			m_RetryButton.GetComponentInChildren<TextMeshProUGUI>().text = retryButtonText;
			m_DismissButton.GetComponentInChildren<TextMeshProUGUI>().text = dismissButtonText;
		}

		private void ShowButtons(bool retryButton, bool dismissButton)
		{
			m_RetryButton.gameObject.SetActive(retryButton);
			m_DismissButton.gameObject.SetActive(dismissButton);
		}

		// When our activity has finished
	    /// -----------------------------------------------------------------------------
	    //  State.FinishedError
	    /// -----------------------------------------------------------------------------
	   public void Timeout()
	    {
	        _ChangeState(ActivityState.FinishedError, "Request timed out.");
			// _ChangeState has already stopped the countdown, so nothing keeps running once the
			// popup is hidden.
			Hide(MenuAnimator.EAnimation.None);

		}
		
	    /// -----------------------------------------------------------------------------
	    //  State.FinishedSuccess
	    /// -----------------------------------------------------------------------------
	    public void Success()
	    {
	        _ChangeState(ActivityState.FinishedSuccess, "Connection restablished!");
	        Hide(MenuAnimator.EAnimation.None);
	    }

	    /// -----------------------------------------------------------------------------
	    //  State.FinishedError
	    /// -----------------------------------------------------------------------------
	    public void Failure()
	    {
	        _ChangeState(ActivityState.FinishedError, Utils.GetTranslation("PopUp/Text/NoConnection"));
	        Hide(MenuAnimator.EAnimation.None);
		}

	    private void _ChangeState(ActivityState newState, string stateString = null)
	    {
	        m_ActivityState = newState;
	        m_StateString   = stateString;
            _Setup();
	    }

		// Reset our state
		void _Reset()
		{
			// Clear our loading icon
			if(m_LoadingIconInstance != null)
			{
				Destroy(m_LoadingIconInstance.gameObject);
			}

			// Only the FinishedError case turns the retry button back on.
			m_RetryButton.gameObject.SetActive(false);
		}

		// Update the GUI depending on our state
		void _Setup()
		{
			// Every state change stops the countdown and clears the handle, so IsShowing returns
			// false afterwards.
			if(m_DCRoutine != null)
			{
				CoroutineExecutor.Instance.StopCoroutine(m_DCRoutine);
			}
			m_DCRoutine = null;
			_Reset();

			switch(m_ActivityState)
			{
				case ActivityState.Waiting:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Starting activity!";
					break;
				case ActivityState.Running:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Activity running...";
					m_LoadingIconInstance = GameObject.Instantiate(m_LoadingIconPrefab, m_PopupTransform);
					break;

				case ActivityState.FinishedSuccess:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Finished successfully!";
					break;

				case ActivityState.FinishedError:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Finished unsuccessfully :(";
					m_RetryButton.gameObject.SetActive(true);
					break;
			}
		}

		// On destroy cleanup
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The countdown runs on CoroutineExecutor rather than on this component, so this call
			// does not reach it.
			StopAllCoroutines();
		}

		internal void ToggleDismiss(bool v)
		{
			m_DismissButton.interactable = v;
		}

		public void StartTimer()
		{
			// Running on CoroutineExecutor keeps the countdown going even if this popup's object
			// is disabled.
			m_DCRoutine = CoroutineExecutor.Instance.StartCoroutine(_DCPopupRoutine());
		}

		public void StopTimer()
		{
			CoroutineExecutor.Instance.StopCoroutine(m_DCRoutine);
			m_DCRoutine = null;

		}

		IEnumerator _DCPopupRoutine()
		{
			// The body is captured once, so each tick rebuilds the suffix rather than appending to
			// the last one.
			string body = m_BodyLabel.text;
			float timer = 15.0f;
			
			while(timer > 0.0f)
			{
				// Waits a frame before each decrement. The cast truncates, so 14.3 seconds left
				// shows (14s), and the final frame, just below zero, shows (0s).
				yield return null;
				timer -= Time.deltaTime;
				int seconds = (int) timer;
				UpdateBody(String.Format("{0} ({1})", body, (seconds.ToString() + "s")));
			}

			// Holds the no-connection message for two seconds with dismiss disabled before
			// leaving.
			timer = 2.0f;
			UpdateBody(Utils.GetTranslation("PopUp/Text/NoConnection"));
			ToggleDismiss(false);
			while(timer > 0.0f)
			{
				yield return null;
				timer -= Time.deltaTime;
			}
			
			// Goes through StopTimer, which clears the static handle, so IsShowing turns false.
			_ExitToMenu();

		}

		public bool IsShowing()
		{
			return m_DCRoutine != null;
		}
		
	}
}
