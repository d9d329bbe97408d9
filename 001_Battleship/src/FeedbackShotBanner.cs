/*
 * Shows a hit or miss banner next to a player's banner. The constructor creates it at zero scale
 * under the player or opponent banner. OnStart scales it in along its animation curve after the
 * given delay, holds it, scales it out and destroys it. IsFinished is always true, so it never
 * holds up the sequence it sits in.
 */
using UnityEngine;

namespace Battleship
{
    public class FeedbackShotBanner : Feedback.IFeedback
    {
        private Data.Game m_Game;
        private bool m_Hit;
        private float m_Delay;
        private UI.ShotBanner m_ShotFeedback;
        private AnimationCurve m_AnimationCurve;

        public FeedbackShotBanner (Data.Game game, bool hit, float delay = 0, string playerOverride = null)
        {
            m_Game = game;
            m_Hit = hit;
            m_Delay = delay;
            bool isPlayer = m_Game.currentPlayerTurn == m_Game.GetLocalPlayer().playerId;            

            Transform parent = null;
            // A non-empty playerOverride chooses the side by that id. Otherwise the side follows
            // whose turn it is, compared with the local player's id.
            if (!string.IsNullOrEmpty(playerOverride))
            {
                parent = playerOverride == m_Game.GetLocalPlayer().playerId ? m_Game.UIGameView.PlayerView.currentPlayerBanner.transform : m_Game.UIGameView.OpponentView.currentOpponentBanner.transform;
            }
            else
            {
                parent = isPlayer ? m_Game.UIGameView.PlayerView.currentPlayerBanner.transform : m_Game.UIGameView.OpponentView.currentOpponentBanner.transform;
            }

            m_ShotFeedback = GameObject.Instantiate(UI.MenuSystem.MenuManager.Instance.ShotFeedbackBannerPrefab);
            m_AnimationCurve = m_ShotFeedback.animationCurve;
            m_ShotFeedback.Init(m_Hit, "");
            m_ShotFeedback.transform.SetParent(parent);
            if (!string.IsNullOrEmpty(playerOverride))
            {
                // The local player's banner gets the shot banner 300 units below it, and the
                // opponent's gets it 150 units above.
                m_ShotFeedback.transform.localPosition = playerOverride == m_Game.GetLocalPlayer().playerId ? Vector3.down * 300 : Vector3.up * 150;
            }
            else
            {
                m_ShotFeedback.transform.localPosition = isPlayer ? Vector3.down * 300 : Vector3.up * 150;
            }
            m_ShotFeedback.transform.localScale = Vector3.zero;

        }

        public bool IsFinished()
        {
            return true;
        }

        public void OnEnd()
        {
        }

        public void OnStart()
        {
            _Show();
        }

        private void _Show()
        {
            // Scale-in takes 0.25 s after m_Delay. Scale-out in _Hide starts 0.75 s later and also
            // takes 0.25 s, so the banner lives for m_Delay + 1.25 s.
            LeanTween.value(m_ShotFeedback.gameObject, 0, 1, 0.25f).setDelay(m_Delay).setOnUpdate((float val) =>
            {
                m_ShotFeedback.transform.localScale = Vector3.one  * m_AnimationCurve.Evaluate(val);
            })
            .setOnComplete(_Hide);
        }

        private void _Hide()
        {
            LeanTween.value(m_ShotFeedback.gameObject, 1, 0, 0.25f).setOnUpdate((float val) =>
            {
                m_ShotFeedback.transform.localScale = Vector3.one * m_AnimationCurve.Evaluate(val);
            })
            .setDelay(0.75f)
            .setOnComplete(() =>
            {
                GameObject.Destroy(m_ShotFeedback.gameObject);
            });
        }

        public void OnUpdate()
        {
        }
    }
}
