/*
 * Builds the visual for a player spending energy: a red "-N" label spawned on that player's energy
 * label, and a pulse that switches the label to the remaining energy. The pulse's text-switch
 * callback starts the floating label's flight, so the label only moves once the number has
 * changed.
 */
namespace Battleship
{
	using UnityEngine;
    using TMPro;
	using Battleship.Data;
	using Battleship.UI;
	using Battleship.View;

    /// <summary>
    /// Feedback for a spend energy action
    /// </summary>
	public class FeedbackSpendEnergy : FeedbackList
    {
        #region Constructors
		public FeedbackSpendEnergy(Game game, string playerId, int playerEnergyBeforeSpending, int energySpent)
        {
			UIGameView gameView = game.UIGameView;

			TextMeshProUGUI labelToAffect = null; // enemy or player
			// Players are compared by reference. The local player gets its own banner label and
			// its hidden-banner energy refreshed; any other player uses the opponent banner.
			if (game.GetLocalPlayer() == game.GetPlayerById(playerId)) { // spending player is the local player
				labelToAffect = gameView.PlayerView.currentPlayerBanner.energyLabel;
				gameView.PlayerView.UpdateHiddenBannerEnergy();
			} else { // spending player is the opponent
				labelToAffect = gameView.OpponentView.currentOpponentBanner.energyLabel;
			}

			if (labelToAffect != null) {
				GameObject prefab = ResourceManager.LoadGridPrefab("EnergyRewardLabel");

				GameObject rewardLabel = (GameObject)Object.Instantiate(prefab, labelToAffect.rectTransform, false);
				TextMeshProUGUI theLabel = rewardLabel.GetComponent<TextMeshProUGUI>();

				theLabel.color = new Color32(255, 131, 131, 255);
				theLabel.text = "-" + energySpent;

				Vector2 posLabelToAffect = labelToAffect.transform.parent.TransformPoint(labelToAffect.transform.localPosition);
				Vector2 posFrom = (Vector2)rewardLabel.transform.parent.InverseTransformPoint(posLabelToAffect);
				// The flight ends one label height below its start, computed in the spawned
				// label's parent space.
				Vector2 posTo = posFrom - new Vector2(0f, labelToAffect.rectTransform.sizeDelta.y * 1f);

				theLabel.alpha = 0f;
				FeedbackRewardAppear move = new FeedbackRewardAppear(theLabel, posFrom, posTo, Vector2.one * 2f, Vector2.one * 2f, 1f, 0.0f, 0.75f, true, true);

				// The pulsed value is the energy before spending minus the amount spent: 5 before
				// and 3 spent shows "2" while the floating label reads "-3".
				FeedbackPulseLabel pulse = new FeedbackPulseLabel(labelToAffect, (playerEnergyBeforeSpending - energySpent).ToString(), 0.15f, 0.5f);
				pulse.OnSwitchText += new FeedbackPulseLabel.Callback(move.StartFlying);

				Add(pulse);
				Add(move);
			}
		}
        #endregion
    }
}
