/*
 * Builds a fixed queue of steps that show an energy reward earned on a hit. A reward label pops up
 * over the struck cell, waits, flies to the energy counter of the side that gets it, plays the
 * energy sound, then pulses the counter to the new value. All work happens in the constructor, and
 * the overrides only forward to FeedbackQueue. If no counter label is chosen, the queue stays
 * empty.
 */
using Battleship.Data;

namespace Battleship
{
    public class FeedbackRewardEnergyHit : FeedbackQueue
    {
		public FeedbackRewardEnergyHit(Game game, string playerId, Coord cellId, int newPlayerEnergy)
        {
			View.UIGameView view = game.UIGameView;
			TMPro.TextMeshProUGUI label = null;
			// In local multiplayer the counter is chosen by whether the local player is human, not
			// by playerId. Elsewhere it is chosen by comparing playerId with the local player's
			// id. The opponent's hidden banner energy is refreshed only in local multiplayer.
			if (game.GameModifiers.Variation == EVariation.LocalMultiplayer)
			{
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
			}
			else
			{
				if (game.GetLocalPlayer().playerId == playerId)
				{
					label = view.PlayerView.currentPlayerBanner.energyLabel;
					view.PlayerView.UpdateHiddenBannerEnergy();
				}
				else
				{
					label = view.OpponentView.currentOpponentBanner.energyLabel;
				}
			}

			if (label != null)
			{
				View.UIGridView targetGridView = game.GetPlayerById(playerId).UIGridView as View.UIGridView;
				UnityEngine.Vector2 position = targetGridView.GetWorldPositionForCoordinate(cellId);

				UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate(UI.ResourceManager.LoadGridPrefab("EnergyRewardLabel"), targetGridView.m_TopLayer, false);
				TMPro.TextMeshProUGUI reward = gameObject.GetComponent<TMPro.TextMeshProUGUI>();

				UnityEngine.Vector2 startPos = label.transform.parent.TransformPoint(label.transform.localPosition);
				UnityEngine.Vector2 endPos = gameObject.transform.parent.InverseTransformPoint(startPos);

				UnityEngine.Vector2 midPos = gameObject.transform.parent.InverseTransformPoint(position);
				// This shifts the point by half a cell on each axis. With a cellSize of 80 it
				// moves by (40, 40) from the position returned for the coordinate.
				midPos = midPos + new UnityEngine.Vector2(targetGridView.cellSize / 2, targetGridView.cellSize / 2);
				reward.alpha = 0;

				// The reward starts transparent and scales from zero to one in place at the cell
				// over 0.15 s. It then flies to the counter's position, which was converted into
				// the top layer's local space.
				Add(new FeedbackRewardAppear(reward, midPos, midPos, UnityEngine.Vector2.zero, UnityEngine.Vector2.one, 0, 1, 0.15f));
				Add(new FeedbackWait(0.35f));
				Add(new FeedbackFlyObject(reward.gameObject, midPos, endPos, 0.15f, true));
				Add(new FeedbackSoundEffect(Audio.EAudioFile.SoundAddEnergy));
				Add(new FeedbackPulseLabel(label, newPlayerEnergy.ToString(), 0.15f, 1.75f));				
			}
		}

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnEnd()
        {
            base.OnEnd();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }
		
		public override bool IsFinished()
		{
			return base.IsFinished();
		}
	}
}
