/*
 * Sets the end-turn button active or inactive and pops its scale from zero along a bounce curve
 * over 0.25 s. The step finishes when that tween completes, and OnEnd then runs the optional
 * onFinish callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    public class FeedbackShowEndTurnButton : Feedback.IFeedback
    {
        private Button m_EndTurnButton;
        private bool m_Show;
        private System.Action m_OnFinish;
        private bool m_Finished = false;

        public FeedbackShowEndTurnButton (Button endTurnButton, bool show, System.Action onFinish)
        {
            m_OnFinish = onFinish;
            m_EndTurnButton = endTurnButton;
            m_Show = show;
        }

        public bool IsFinished()
        {
            return m_Finished;
        }

        public void OnEnd()
        {
            if (m_OnFinish != null)
            {
                m_OnFinish();
            }
        }

        public void OnStart()
        {
      
            var curve = Utils.GetAnimationCurveBounce();
            m_EndTurnButton.transform.localScale = Vector3.zero;
            // The scale tween runs even when show is false, so finishing and the callback do not
            // depend on whether the button is visible.
            m_EndTurnButton.gameObject.SetActive(m_Show);
            LeanTween.value(m_EndTurnButton.gameObject, 0, 1, 0.25f).setOnUpdate((float dt) =>
            {
                m_EndTurnButton.transform.localScale = Vector3.one * curve.Evaluate(dt);
            })
            .setOnComplete(() =>
            {
                m_Finished = true;
            });
        }

        public void OnUpdate()
        {
			
        }
    }
}
