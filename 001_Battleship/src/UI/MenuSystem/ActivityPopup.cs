/*
 * Runs a cancellable, timed activity popup. Shown with ActivityArgs, it keeps the messages and the
 * timeout. StartActivity enters Running and starts a countdown coroutine. Success, Failure or
 * Timeout then end the activity, or the countdown ends it with the timeout message. Every change
 * goes through _ChangeState, which stops the countdown once the state leaves Running and then
 * redraws the body text, loading icon and single action button in _Setup.
 */
using System;
using System.Collections;
using Battleship.Audio;
using FENLEREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	public class ActivityPopup : Popup<ActivityPopup>
	{
		// A delegate that may be set during level setup to show custom options on finish.
		public event Action OnCancel;

		public enum ActivityState{
			Waiting,
			Running,
			FinishedSuccess,
			FinishedError
		}

		[Serializable]
        public class ActivityArgs : PopupArgs 
		{
			public string RunningMsg; 
			public string WaitingMsg;
			public string SuccessMsg; 
			public string FailureMsg;
			public string TimeoutMsg;

			/// <summary>
			/// Seconds the activity may stay Running before TimeoutRoutine fails it with
			/// TimeoutMsg.
			/// </summary>
			public float Timeout;

			/// <summary>
			/// h and b become the base header and body; timeout defaults to 10 seconds.
			/// </summary>
			public ActivityArgs(string h, string b, string runMsg, string waitMsg, string succMsg, string failMsg, string timeoutMsg = "", float timeout = 10.0f) : base(h,b) 
			{
				RunningMsg = runMsg;
				WaitingMsg = waitMsg;
				SuccessMsg = succMsg;
				FailureMsg = failMsg;
				Timeout = timeout;
				TimeoutMsg = timeoutMsg;
			}
		}

		// Local attributes
		private ActivityState 		m_ActivityState;
		[SerializeField] private Transform    m_LoadingContainer;
        [SerializeField] private LoadingIcon  m_LoadingIconPrefab;
        private LoadingIcon			m_LoadingIconInstance;
        [SerializeField] private Button       m_ActionButton;
		private TextMeshProUGUI		m_ActionButtonLabel;
        private string	       		m_StateString;
		
		// Get our activity args
		private ActivityArgs 		m_ActivityArgs;
		/// <summary>
		/// Handle of the countdown, kept so _ChangeState can stop it when the activity ends early;
		/// null when none is running.
		/// </summary>
		private Coroutine			m_TimeoutRoutine;

		// General Lifecycle
		protected override void Awake()
		{
			base.Awake();
			m_ActionButtonLabel = m_ActionButton.GetComponentInChildren<TextMeshProUGUI>();
			m_ActionButton.onClick.AddListener(OnActionButtonPressed);
		}

		protected override void Setup()
		{
			base.Setup();
			// Shows must pass ActivityArgs: with plain PopupArgs this is null, and every state
			// method reads its message from it.
			m_ActivityArgs = m_BaseArgs as ActivityArgs;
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
        //  State.Waiting
        /// -----------------------------------------------------------------------------
        public void StartActivity()
        {
            // Running is set before the countdown starts because TimeoutRoutine fails the activity
            // only if it is still Running. Unity runs a coroutine up to its first yield inside
            // StartCoroutine, so a Timeout of zero or less fails the activity before this call
            // returns.
            _ChangeState(ActivityState.Running, m_ActivityArgs.RunningMsg);
            m_TimeoutRoutine = StartCoroutine(TimeoutRoutine());
        }
        IEnumerator TimeoutRoutine()
        {
        	float time = m_ActivityArgs.Timeout;
            // Counts in whole seconds, so a fractional timeout rounds up: 2.5 runs through 2.5,
            // 1.5 and 0.5 and waits three seconds.
            while (time > 0)
            {
                time -= 1.0f;
                yield return new WaitForSeconds(1.0f);
            }

            // The Running check keeps a late expiry from overwriting a state that was set by
            // another path.
            if(this.gameObject != null && m_ActivityState == ActivityState.Running)
        	{
        		_ChangeState(ActivityState.FinishedError, m_ActivityArgs.TimeoutMsg);
        	}
        }

	    /// -----------------------------------------------------------------------------
        //  State.Running
        /// -----------------------------------------------------------------------------

        /// <summary>
        /// Called when the activity times out.
        /// </summary>
        public void Timeout()
        {
            _ChangeState(ActivityState.FinishedError, m_ActivityArgs.TimeoutMsg);
        }

        // When our activity has finished
	    /// -----------------------------------------------------------------------------
	    //  State.FinishedSuccess
	    /// -----------------------------------------------------------------------------
	    public void Success()
	    {
	        _ChangeState(ActivityState.FinishedSuccess, m_ActivityArgs.SuccessMsg);
	    }

	    /// -----------------------------------------------------------------------------
	    //  State.FinishedError
	    /// -----------------------------------------------------------------------------
	   public void Failure()
	    {
	        _ChangeState(ActivityState.FinishedError, m_ActivityArgs.FailureMsg);
	    }

	    private void _ChangeState(ActivityState newState, string stateString = null)
	    {
	        m_ActivityState             = newState;
	        m_StateString               = stateString;

	        // Only leaving Running stops the countdown, so re-entering Running keeps a countdown
	        // that is already going.
	        if(m_ActivityState != ActivityState.Running && m_TimeoutRoutine != null) 
	        {
	            StopCoroutine(m_TimeoutRoutine);
	            m_TimeoutRoutine = null;
	        }	        
	        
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
			// Destroys the previous loading icon first, so entering Running again does not stack
			// icons.
			_Reset();
			AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);
			switch(m_ActivityState)
			{
				case ActivityState.Waiting:
				    // Each case uses its fixed text only when the state was entered with a null
				    // message.
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Starting activity!";
					m_ActionButtonLabel.text = Utils.GetTranslation("General/Button/Cancel");
					m_ActionButton.interactable = false;
					break;

				case ActivityState.Running:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Activity running...";
					m_LoadingIconInstance = GameObject.Instantiate(m_LoadingIconPrefab, m_LoadingContainer);
					m_ActionButtonLabel.text = Utils.GetTranslation("General/Button/Cancel");
					m_ActionButton.interactable = true;
					break;

				case ActivityState.FinishedSuccess:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Finished successfully!";
					m_ActionButtonLabel.text = Utils.GetTranslation("General/Button/Cancel");
					m_ActionButton.interactable = false;
					break;

				case ActivityState.FinishedError:
				    m_BodyLabel.text = (m_StateString != null) ? m_StateString : "Finished unsuccessfully :(";
					// Error is the only state that forces the button visible, and it relabels it
					// OK so that it closes the popup.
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
				// Cancelling only raises OnCancel; the state and the popup stay as they are.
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
