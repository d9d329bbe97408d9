/*
 * Plays a hit-point loss on a player's banner. The local player's or the opponent's banner is
 * chosen, and its hit-point glow is reset to hidden at scale zero. OnStart builds one staggered
 * segment feedback for each lost hit, pulses the glow and registers itself on a per-banner wrapper
 * component. The wrapper's Update calls OnUpdate each frame. Each feedback also drives the chain
 * of earlier hits it displaced. When its own segments finish, it ends them, refreshes the hidden
 * banner and hands the wrapper back to its predecessor.
 */
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.View;
using FENLEREN;
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship {
	/// <summary>
	/// This component lives on the banner's glow object and advances whichever hit-point feedback
	/// is registered on it.
	/// </summary>
	public class FeedbackLoseHitPointsWrapper : MonoBehaviour {
		public FeedbackLoseHitPoints feedback { get; set; }

		void Update() {
			if (feedback != null) {
				feedback.OnUpdate();
			}
		}
	}

	public class FeedbackLoseHitPoints : IFeedback {
		private Game m_Game;
		private GamePlayer m_Player;
		private int m_Hits;
		private AnimationCurve m_AnimationCurve;
		private PlayerBanner m_PlayerBanner;
		private FeedbackList m_SegmentFeedbackList;

		private float m_Delay = 0.1f;

		private FeedbackLoseHitPointsWrapper m_Wrapper;
		private FeedbackLoseHitPoints m_Previous;

		public FeedbackLoseHitPoints(Game game, GamePlayer player, int hits) {
			m_Game = game;
			m_Player = player;
			m_Hits = hits;
			m_PlayerBanner = player.playerId == game.GetLocalPlayer().playerId
				? game.UIGameView.PlayerView.currentPlayerBanner
				: game.UIGameView.OpponentView.currentOpponentBanner;

			m_AnimationCurve = Utils.GetAnimationCurveBounceHPGlow();

			// An existing wrapper is reused, so every hit on the same banner shares one component
			// and one registered feedback.
			m_Wrapper = m_PlayerBanner.HitPointGlow.gameObject.GetComponent<FeedbackLoseHitPointsWrapper>();
			if (m_Wrapper == null) {
				m_Wrapper = m_PlayerBanner.HitPointGlow.gameObject.AddComponent<FeedbackLoseHitPointsWrapper>();
			}

			m_PlayerBanner.HitPointGlow.transform.localScale = Vector3.zero;
			m_PlayerBanner.HitPointGlow.gameObject.SetActive(false);
		}

		public bool IsFinished() {
			// This always returns true, so completion is tracked through the wrapper, not through
			// this method.
			return true;
		}

		public void OnEnd() {
		}

		public void OnStart() {
			GameObject hitPointExplosionPrefab = ResourceManager.LoadAnimation("HitPointExplosion", "ingame");
			Image[] lastSegments = m_PlayerBanner.LifeBar.GetLastSegments(m_Hits);
			if (lastSegments == null || m_PlayerBanner == null || m_PlayerBanner.LifeBar == null) {
                return;
            }
            
			m_SegmentFeedbackList = new FeedbackList();
			for (int i = 0; i < lastSegments.Length; i++) {
				// Each segment waits 0.1 s more than the one before. For example, 3 hits give
				// delays of 0, 0.1 and 0.2 s.
				m_SegmentFeedbackList.Add(new FeedbackHitPointLost(lastSegments[i], m_PlayerBanner.LifeBar.ActiveColor, m_PlayerBanner.LifeBar.InactiveColor, hitPointExplosionPrefab, m_Delay * i));
			}

			m_PlayerBanner.HitPointGlow.gameObject.SetActive(true);
			// The glow scale follows the bounce curve over 0.75 s and is hidden and zeroed again
			// at the end.
			LeanTween.value(m_PlayerBanner.gameObject, 0, 1, 0.75f)
				.setOnUpdate(dt => {
					m_PlayerBanner.HitPointGlow.transform.localScale = Vector3.one * m_AnimationCurve.Evaluate(dt);
				})
				.setOnComplete(() => {
					m_PlayerBanner.HitPointGlow.gameObject.SetActive(false);
					m_PlayerBanner.HitPointGlow.transform.localScale = Vector3.zero;
				});

			if (m_SegmentFeedbackList != null) {
				m_SegmentFeedbackList.OnStart();
			}

			// Registering the wrapper last keeps any earlier hit still animating on this
			// banner, and this feedback drives it until it is done.
			m_Previous = m_Wrapper.feedback;
			m_Wrapper.feedback = this;
		}

        public void OnUpdate() {
            if (m_Previous != null) {
                m_Previous.OnUpdate();
                // Once the previous feedback has cleared its segments, it drops out of the chain
                // and its own predecessor takes its place.
                if (m_Previous.m_SegmentFeedbackList == null) {
                    m_Previous = m_Previous.m_Previous;
                }
            }
            if (m_SegmentFeedbackList != null) {
                if (m_SegmentFeedbackList.IsFinished() == false) {
                    m_SegmentFeedbackList.OnUpdate();
                    return;
                }

                m_SegmentFeedbackList.OnEnd();
                
                // The hidden banner for the same side is refreshed only after every segment
                // animation has ended.
                if (m_Player.playerId == m_Game.GetLocalPlayer().playerId) {
					m_Game.UIGameView.PlayerView.hiddenPlayerBanner.Refresh(true);
				} else {
					m_Game.UIGameView.OpponentView.hiddenOpponentBanner.Refresh(true);
				}

                m_SegmentFeedbackList = null;
                // Ownership is handed back only if no later hit has taken the wrapper. A later hit
                // already holds this one as its predecessor.
                if (m_Wrapper.feedback == this) {
                    m_Wrapper.feedback = m_Previous;
                }
            }
        }
    }
}
