/*
 * Plays a prefab animation on an overlay layer by returning a feedback sequence that the caller
 * runs. The sequence hides the menu, fades the overlay's canvas group in while the animation
 * plays, fades it out, then shows the menu again. Start must run before AddAnimation, since it
 * stores the single static instance and caches the canvas group that every step uses. The fades
 * are LeanTween value tweens that write the canvas alpha on each update and mark themselves
 * finished when the tween completes.
 */
using UnityEngine;
using UnityEngine.UI;
using Battleship.Feedback;

namespace Battleship {
	/// <summary>
	/// Manager that overlays a layer above the game demostrating animations and status info, will overlap all game elements.
	/// </summary>
	public class AnimationsOverlay : MonoBehaviour {
		CanvasGroup			m_CanvasGroup;

		static AnimationsOverlay m_Instance;

		/////////////////////////////////////////////////////////////////////////////////////////////////////	
		void Start () {
			// Shared by AddAnimation and every fade tween, so an overlay started later replaces
			// this one for all later calls.
			m_Instance = this;
			m_CanvasGroup = GetComponent<CanvasGroup>();
			m_CanvasGroup.alpha = 0;
		}//Start

	/////////////////////////////////////////////////////////////////////////////////////////////////////	
		/// <summary>
		/// Play an animation in this layer
		/// </summary>
		/// <param name="prefab">Reference to animation prefab</param>
		/// <param name="arenaId">String ID for feedback based on duel arena</param>
		public static IFeedback AddAnimation(GameObject prefab, string arenaId) {

			// Steps are added in this order: hide the menu, fade in alongside the animation, fade
			// out over 0.25 s, then show the menu.
			FeedbackQueue queue = new FeedbackQueue();

			// Fade in animation
			FeedbackList fade = new FeedbackList();
			// Because isStart is true, the constructor moves the overlay to the last sibling and
			// zeroes its alpha as soon as AddAnimation is called, before the sequence plays.
			fade.Add(new FeedbackFade(m_Instance, 0, 1, 0.5f, true));
			fade.Add(new FeedbackUnityAnimWrapper(prefab, m_Instance.transform, arenaId));
			queue.Add(new FeedbackToggleMenu(m_Instance, true));
			queue.Add(fade);
			queue.Add(new FeedbackFade(m_Instance, 1, 0, 0.25f, false));
			queue.Add(new FeedbackToggleMenu(m_Instance, false));

			return queue;
		}//AddAnimations

	/////////////////////////////////////////////////////////////////////////////////////////////////////	
		public void SetVisible(bool state) {
			// Sets alpha directly with no tween, unlike FeedbackFade.
			m_CanvasGroup.alpha = state? 1 : 0;
		}//SetVisible

		/////////////////////////////////////////////////////////////////////////////////////////////////////	
		private class FeedbackToggleMenu : IFeedback {
			private AnimationsOverlay m_Overlay;
			private bool m_Toggle;
			
			public FeedbackToggleMenu(AnimationsOverlay overlay, bool toggle) {
				m_Overlay = overlay;
				m_Toggle = toggle;
			}
			
			/// <summary>
			/// Reports done at once, so all of this step's work happens in OnStart.
			/// </summary>
			public bool IsFinished() {
				return true;
			}
			
			public void OnEnd() {
			
			}
			
			public void OnStart() {
				if (m_Toggle) {
					// Searches this object and its parents for the MenuManager on every call.
					m_Overlay.GetComponentInParent<Battleship.UI.MenuSystem.MenuManager>().TempHide();
				} else {
			 		m_Overlay.GetComponentInParent<Battleship.UI.MenuSystem.MenuManager>().TempShow();
				}
			}
			
			public void OnUpdate() {
			
			}
		}//FeedbackToggleMenu

		/////////////////////////////////////////////////////////////////////////////////////////////////////	
		private class FeedbackFade : IFeedback {
			AnimationsOverlay m_Overlay;

			float m_From;
			float m_To;
			float m_Time;
			bool m_Finished;

			public FeedbackFade(AnimationsOverlay g, float from, float to, float time, bool isStart) {
				m_Overlay = g;
				m_From = from;
				m_To = to;
				m_Finished = false;
				m_Time = time;

				if (isStart) {
					m_Overlay.transform.SetAsLastSibling();
					m_Overlay.m_CanvasGroup.alpha = 0;
				}
			}

			public bool IsFinished() {
				return m_Finished;
			}

			public void OnEnd() {

			}

			public void OnStart() {
				// Tweens from m_From to m_To over m_Time seconds, so the value passed to the
				// update callback is the current alpha, not a time delta.
				LeanTween.value(AnimationsOverlay.m_Instance.gameObject, m_From, m_To, m_Time)
				.setOnUpdate((float dt)=>{
					AnimationsOverlay.m_Instance.m_CanvasGroup.alpha = dt;
				})
				.setOnComplete(()=>{
					// IsFinished stays false until the tween completes.
					m_Finished = true;
				});
			}

			public void OnUpdate() {

			}
		}
	}//class
}//namespace
