/*
 * Shows progress while joining a friend's game, with four states and one action button but no
 * countdown of its own. JoinFriendGame enters Running with a loading icon. Timeout, Success and
 * Failure, all called from outside, set a finished state with a translated message. Each change
 * redraws through _ChangeState and _Setup. The action button cancels while running, closes the
 * popup after an error and does nothing after success.
 */
using System;
using Battleship.Audio;
using FENLEREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	public class JoinFriendGamePopup : Popup<JoinFriendGamePopup>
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
        [SerializeField] private Button       m_ActionButton;
		private TextMeshProUGUI		m_ActionButtonLabel;
        private string	       		m_StateString;
		
		public int ActivityTimeout = 10;

		// General Lifecycle
		protected override void Awake()
		{
			base.Awake();
			m_ActionButtonLabel = m_ActionButton.GetComponentInChildren<TextMeshProUGUI>();
			// The label is cached so _Setup can switch the button between Cancel and OK.
			m_ActionButton.onClick.AddListener(OnActionButtonPressed);
		}

		// Cancel our activity before it is finished
		private void _Cancel()
		{
			if(OnCancel != null)
			{
				OnCancel();
			}
		}

	    /// -----------------------------------------------------------------------------
        //  State.Running
        /// -----------------------------------------------------------------------------
        public void JoinFriendGame()
        {
            _ChangeState(ActivityState.Running, Utils.GetTranslation("PopUp/Text/JoiningGame"));
        }
        
	    /// -----------------------------------------------------------------------------
        //  State.FinishedError
        /// -----------------------------------------------------------------------------

		/// <summary>
		/// Called when we timeout while trying to find a server
		/// </summary>
		public void Timeout()
		{
		    _ChangeState(ActivityState.FinishedError, Utils.GetTranslation("PopUp/Text/NotAvailable"));
		}
	    /// -----------------------------------------------------------------------------
	    //  State.FinishedSuccess
	    /// -----------------------------------------------------------------------------
	    public void Success()
	    {
	        _ChangeState(ActivityState.FinishedSuccess, Utils.GetTranslation("PopUp/Text/Found"));
	    }

	    /// -----------------------------------------------------------------------------
	    //  State.FinishedError
	    /// -----------------------------------------------------------------------------
	    public void Failure()
	    {
	        // Failure and Timeout both end in FinishedError and differ only in the message shown.
	        _ChangeState(ActivityState.FinishedError, Utils.GetTranslation("PopUp/Text/InvalidCode"));
	    }

	    private void _ChangeState(ActivityState newState, string stateString = null)
	    {
	        m_ActivityState             = newState;
	        m_StateString               = stateString;

	        // Update the GUI based on game state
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
		}

		// Update the GUI depending on our state
		void _Setup()
		{
			// Destroying the previous icon first keeps a repeated JoinFriendGame from stacking
			// icons.
			_Reset();
			AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);
			switch(m_ActivityState)
			{
				case ActivityState.Waiting:
				    // The fixed text is used only when a state is entered with a null message.
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Starting activity!";
					m_ActionButtonLabel.text = Utils.GetTranslation("General/Button/Cancel");
					m_ActionButton.interactable = false;
					break;

				case ActivityState.Running:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Activity running...";
					m_LoadingIconInstance = GameObject.Instantiate(m_LoadingIconPrefab, m_LoadingContainer);
					m_ActionButtonLabel.text = Utils.GetTranslation("General/Button/Cancel");
					// Running is the only state where Cancel can be pressed; in Waiting and after
					// success the button is disabled.
					m_ActionButton.interactable = true;
					break;

				case ActivityState.FinishedSuccess:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Finished successfully!";
					m_ActionButtonLabel.text = Utils.GetTranslation("General/Button/Cancel");
					m_ActionButton.interactable = false;
					break;

				case ActivityState.FinishedError:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Finished unsuccessfully :(";
					// Error is the only state that forces the button visible, and it turns it into
					// OK, which hides the popup.
					m_ActionButton.gameObject.SetActive(true);
					m_ActionButtonLabel.text = Utils.GetTranslation("PopUp/Button/Ok");
					m_ActionButton.interactable = true;
					break;
			}
		}

		// Handle our dismissal button
		public void OnActionButtonPressed()
		{
			switch(m_ActivityState)
			{
				case ActivityState.Waiting:
				// Cancelling only raises OnCancel; the state and the popup stay unchanged.
				case ActivityState.Running:		_Cancel();	break;
				case ActivityState.FinishedError:
					Hide (MenuAnimator.EAnimation.None);
					break;
				case ActivityState.FinishedSuccess: break;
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
