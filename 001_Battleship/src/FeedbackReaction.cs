/*
 * Briefly swaps both commander avatars to hit or miss reaction sprites after a shot, then restores
 * them. The constructor finds the avatar images and builds sprite ids from each fleet id and whose
 * turn it is. It then loads both reaction sprites and remembers the current ones. OnStart
 * schedules the swap after the delay and the restore after the duration, and reports finished at
 * once, so this feedback never holds up what follows it.
 */
using UnityEngine;
using UnityEngine.UI;
using Battleship.UI;

namespace Battleship
{
    public class FeedbackReaction : Feedback.IFeedback
    {
        private Image m_PlayerAvatar;
        private Image m_OpponentAvatar;
        private Sprite m_PlayerReaction;
        private Sprite m_OpponentReaction;
        private Sprite m_DefaultPlayerSprite;
        private Sprite m_DefaultOppSprite;
        private float m_Delay;
        private float m_Duration;
        private bool m_Finished;

        // ==============================================================================================================================================================
        public FeedbackReaction(Data.Game game, bool hit, float delay, float duration = 1f)
        {
            m_Delay = delay;
            m_Duration = duration;

            // Decides which side fired, which picks the suffixes below.
            bool isLocalTurn = game.currentPlayerTurn == game.GetLocalPlayer().playerId;

            m_PlayerAvatar = game.UIGameView.PlayerView.currentPlayerBanner.CommanderAvatar;
            m_OpponentAvatar = game.UIGameView.OpponentView.currentOpponentBanner.CommanderAvatar;

            // "_CLA" is removed from each fleet id; the shortened id is kept as the second lookup
            // key, while the first key gains a role and outcome suffix.
            string playerFleetId = game.GetLocalPlayer().fleetDescId.Replace("_CLA", "");
            string opponentFleetId = game.GetOpponentForPlayer(game.GetLocalPlayer().playerId).fleetDescId.Replace("_CLA", "");
            string playerReactionId = playerFleetId;
            string opponentReactionId = opponentFleetId;

            // On the local turn with a hit, fleet id "X" gives "X_PL_HIT" for the player and the
            // opponent's id gets "_OPP_HIT"; on the opponent's turn the two suffixes swap sides.
            if (isLocalTurn)
            {
                playerFleetId += hit ? "_PL_HIT" : "_PL_MISS";
                opponentFleetId += hit ? "_OPP_HIT" : "_OPP_MISS";
            }
            else
            {
                playerFleetId += hit ? "_OPP_HIT" : "_OPP_MISS";
                opponentFleetId += hit ? "_PL_HIT" : "_PL_MISS";
            }

            m_PlayerReaction = ResourceManager.LoadCommanderReactionTexture(playerFleetId, playerReactionId);
            m_OpponentReaction = ResourceManager.LoadCommanderReactionTexture(opponentFleetId, opponentReactionId);
            // The sprites current at construction are the ones put back after the reaction.
            m_DefaultPlayerSprite = m_PlayerAvatar.sprite;
            m_DefaultOppSprite = m_OpponentAvatar.sprite;
        }

        // ==============================================================================================================================================================
        public bool IsFinished()
        {
            return m_Finished;
        }

        // ==============================================================================================================================================================
        public void OnEnd()
        {
        }

        // ==============================================================================================================================================================
        public void OnStart()
        {
            // The timers run on LeanTween, apart from the feedback loop, and OnEnd does not cancel
            // them.
            LeanTween.delayedCall(m_Delay, () =>
            {
                // The null checks skip the swap or the restore when an avatar image was destroyed
                // before its timer fired.
                if (m_PlayerAvatar != null && m_OpponentAvatar != null)
                {
                    m_PlayerAvatar.sprite = m_PlayerReaction;
                    m_OpponentAvatar.sprite = m_OpponentReaction;

                    LeanTween.delayedCall(m_Duration, () =>
                    {
                        if (m_PlayerAvatar != null && m_OpponentAvatar != null)
                        {
                            m_PlayerAvatar.sprite = m_DefaultPlayerSprite;
                            m_OpponentAvatar.sprite = m_DefaultOppSprite;
                        }
                    });
                }
            });

            // Finished right after scheduling, so a queue moves on while the swap is still pending
            // or showing.
            m_Finished = true;
        }

        // ==============================================================================================================================================================
        public void OnUpdate()
        {
        }
    }
}
