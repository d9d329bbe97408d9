/*
 * Shows matchmaking progress and closes itself once matchmaking ends. Awake draws the default
 * Waiting state, and StartMatchmaking switches to Running with a loading icon. Timeout, Success
 * and Failure each set a finished state with a translated message and then hide the popup at once.
 * The dismiss button hides the popup through the base listener and then raises OnCancel.
 */
using System;
using Battleship.Audio;
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	public class MatchmakingPopup : Popup<MatchmakingPopup>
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
        [SerializeField] private Transform    m_LoadingContainer;
        [SerializeField] private LoadingIcon  m_LoadingIconPrefab;
        private LoadingIcon			m_LoadingIconInstance;
        [SerializeField] private Button       m_RetryButton;
        private string	       		m_StateString;
		
		public int ActivityTimeout = 10;

		// General Lifecycle
		protected override void Awake()
		{
			base.Awake();
		    // The state is still the default Waiting and no message is set, so this shows the
		    // fallback text.
		    _Setup();
			// Added after the base listener, so a dismiss hides the popup first and then raises
			// OnCancel.
			m_DismissButton.onClick.AddListener(() => { _Cancel(); });
		}

        /// -----------------------------------------------------------------------------
        //  State.Running
        /// -----------------------------------------------------------------------------
		public void StartMatchmaking()
		{
		    _ChangeState(ActivityState.Running, Utils.GetTranslation("PopUp/Text/Finding"));
		}

		// Cancel our activity before it is finished
		private void _Cancel()
		{
			if(OnCancel != null)
			{
				OnCancel();
			}
		}

		// When our activity has finished
	    /// -----------------------------------------------------------------------------
	    //  State.FinishedError
	    /// -----------------------------------------------------------------------------
	   public void Timeout()
	    {
	        _ChangeState(ActivityState.FinishedError, Utils.GetTranslation("PopUp/Text/PlayerNotFound"));
			// Timeout and Failure show the same message, and both hide right after the state
			// change.
			Hide(MenuAnimator.EAnimation.None);

		}

	    /// -----------------------------------------------------------------------------
	    //  State.FinishedSuccess
	    /// -----------------------------------------------------------------------------
	    public void Success()
	    {
	        _ChangeState(ActivityState.FinishedSuccess, Utils.GetTranslation("PopUp/Text/Found"));
	        Hide(MenuAnimator.EAnimation.None);
	    }

	    /// -----------------------------------------------------------------------------
	    //  State.FinishedError
	    /// -----------------------------------------------------------------------------
	    public void Failure()
	    {
	        _ChangeState(ActivityState.FinishedError, Utils.GetTranslation("PopUp/Text/PlayerNotFound"));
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

			// The retry button is hidden on every redraw and shown again only for FinishedError.
			m_RetryButton.gameObject.SetActive(false);
		}

		// Update the GUI depending on our state
		void _Setup()
		{
			_Reset();
			// Plays on every redraw, including the one from Awake.
			AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);

			switch(m_ActivityState)
			{
				case ActivityState.Waiting:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Starting activity!";
					break;

				case ActivityState.Running:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Activity running...";
					// _Reset has already destroyed the previous icon, so repeated StartMatchmaking
					// calls keep a single icon.
					m_LoadingIconInstance = GameObject.Instantiate(m_LoadingIconPrefab, m_LoadingContainer);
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
			StopAllCoroutines();
		}
	}
}
