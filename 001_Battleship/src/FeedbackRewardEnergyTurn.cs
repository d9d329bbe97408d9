/*
 * Plays the turn-start energy bonus. Once StartFlying is given the turn banner, a "+2" label
 * appears below the banner's energy bonus image and flies to the active side's energy counter. A
 * sound plays and the counter pulses to the stored energy value. Until StartFlying runs there is
 * no queue, so IsFinished stays false unless the mouse is released. Releasing the left mouse
 * button at any point marks the step finished and skips the rest.
 */
using System;
using Battleship.Audio;
using Battleship.UI;

namespace Battleship
{
    public class FeedbackRewardEnergyTurn : Feedback.IFeedback
    {
        private bool m_Finished;
		private FeedbackQueue m_Queue;
		private FeedbackTurnBanner m_TurnBanner;
		private int m_PlayerEnergy;

		public FeedbackRewardEnergyTurn(int playerEnergy)
		{
			m_PlayerEnergy = playerEnergy;
		}

        public void OnStart()
        {
			m_Finished = false;
		}

        public void OnUpdate()
        {
			if (m_Queue != null)
			{
				m_Queue.OnUpdate();
			}

			// Releasing the left mouse button ends this feedback without waiting for the inner
			// queue to finish.
			if (UnityEngine.Input.GetMouseButtonUp(0))
			{
				m_Finished = true;
			}
        }

		public void StartFlying(FeedbackTurnBanner banner, float timeLeftShowing, float timeLeftExit)
		{
			m_Queue = new FeedbackQueue();
			m_TurnBanner = banner;
			
			//Start Value
			UnityEngine.Transform parent = m_TurnBanner.startTurnBanner.transform.parent;
            UnityEngine.RectTransform energyBonusTransform = m_TurnBanner.startTurnBanner.energyBonusImage.transform as UnityEngine.RectTransform;
			UnityEngine.Vector2 imagePosition = m_TurnBanner.startTurnBanner.energyBonusImage.transform.localPosition;
			
			UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate(UI.ResourceManager.LoadGridPrefab("EnergyRewardLabel"), parent, false);
			
			TMPro.TextMeshProUGUI reward = gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			reward.text = "+2";
			
			// Positions are in the banner parent's local space. Start sits a quarter of the image
			// size left of and below the image, and mid sits one full image height further down.
			// For example, a 100x40 image at (0,0) gives start (-25,-10) and mid (-25,-50).
			UnityEngine.Vector2 startPos = imagePosition - new UnityEngine.Vector2(energyBonusTransform.sizeDelta.x * 0.25f, energyBonusTransform.sizeDelta.y * 0.25f);
			UnityEngine.Vector2 midPos = startPos - new UnityEngine.Vector2(0, energyBonusTransform.sizeDelta.y * 1.0f);
			
			//Target Pos & Counter			
			Data.Game game = GameController.Instance.GetGame();
			View.UIGameView view = game.UIGameView;
			TMPro.TextMeshProUGUI label = null;
			if (game.GetLocalPlayer().logicType == Data.GamePlayer.ELogicType.Human)
			{
				label = view.PlayerView.currentPlayerBanner.energyLabel;
				view.PlayerView.UpdateHiddenBannerEnergy();
			}
			else
			{
				label = view.OpponentView.currentOpponentBanner.energyLabel;
				view.OpponentView.UpdateHiddenBannerEnergy();
			}

			UnityEngine.Vector2 localEndPos = label.transform.parent.TransformPoint(label.transform.localPosition);
			UnityEngine.Vector2 endPos = gameObject.transform.parent.InverseTransformPoint(localEndPos);
			
			reward.alpha = 0;

			// The reward waits half the remaining banner display time. It then fades in at double
			// scale while moving from start to mid over one second.
			m_Queue.Add(new FeedbackWait(timeLeftShowing / 2));
			m_Queue.Add(new FeedbackRewardAppear(reward, startPos, midPos, UnityEngine.Vector2.one * 2, UnityEngine.Vector2.one * 2, 0, 1, 1));
			m_Queue.Add(new FeedbackFlyObject(reward.gameObject, midPos, endPos, 0.15f, true));
			m_Queue.Add(new FeedbackSoundEffect(EAudioFile.SoundAddEnergy));
			m_Queue.Add(new FeedbackPulseLabel(label, m_PlayerEnergy.ToString(), 0.15f, 1.75f));
			
			m_Queue.OnStart();
		}

        public bool IsFinished()
        {
			if (m_Finished)
			{
				// On an early finish the player banner's energy label is reset to unit scale,
				// because a pulse may have been cut off while enlarged.
				FENLEREN.Singleton<GameController>.Instance.GetGame().UIGameView.PlayerView.currentPlayerBanner.energyLabel.rectTransform.localScale = UnityEngine.Vector3.one;
				return true;
			}
			if (m_Queue == null)
			{
				return false;
			}
			return m_Queue.IsFinished();
        }

        public void OnEnd()
        {
			if (m_Queue != null)
			{
				m_Queue.OnEnd();
			}
        }
    }
}
