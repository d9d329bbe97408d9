/*
 * Plays the ship-sunk banner as three chained LeanTween stages. First the background slides in
 * while the lines grow. Next the label drifts across while the lines stretch slightly. Finally
 * everything fades and slides out, and the banner is destroyed. The constructor creates the banner
 * and places it off to one side. OnStart hides an open pause menu before showing the banner.
 * IsFinished is always true, so the caller does not wait for the animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.UI.MenuSystem;

namespace Battleship
{
    public class FeedbackShipSunkBanner : Feedback.IFeedback
    {
        private UI.ShipSunkBanner m_ShipSunkBanner;
        private float m_ScreenWidth;
        private float m_LabelStartOffset;
        private float m_LabelEndOffset;
        private float m_BannerStartOffset;
        private float m_BannerEndOffset;
        private Vector3 m_BannerBackgroundStartPos;
        /// <summary>
        /// With m_PlayerTurn true, the label starts 50 units left and ends 50 units right, and the
        /// background starts one screen width to the left. False mirrors both.
        /// </summary>
        private bool m_PlayerTurn = true;
        private float m_LineWidth = 600;
        private float m_TextOffset = 50;

        public FeedbackShipSunkBanner ()
        {   
            m_ScreenWidth = Screen.width; 
            m_LabelStartOffset = m_PlayerTurn ? -m_TextOffset : m_TextOffset;
            m_LabelEndOffset = m_PlayerTurn ? m_TextOffset : -m_TextOffset;
            m_BannerStartOffset = m_PlayerTurn ? -m_ScreenWidth : m_ScreenWidth;
            m_BannerEndOffset = m_PlayerTurn ? m_ScreenWidth : - m_ScreenWidth;
            Transform parent = MenuManager.Instance.AnimationsOverlay.transform;
            m_ShipSunkBanner = GameObject.Instantiate(MenuManager.Instance.ShipSunkBannerPrefab, parent);
            m_ShipSunkBanner.Init();
            m_BannerBackgroundStartPos = m_ShipSunkBanner.BannerBackground.transform.localPosition;
            m_ShipSunkBanner.Label.transform.localPosition = Vector3.right * m_LabelStartOffset;
            m_ShipSunkBanner.BannerBackground.transform.localPosition = new Vector3(m_BannerStartOffset, m_BannerBackgroundStartPos.y, m_BannerBackgroundStartPos.z);
            // SetAsLastSibling draws the banner above the other children of the animations
            // overlay.
            m_ShipSunkBanner.transform.SetAsLastSibling();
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
            // hide pause menu if it's open
            PauseMenu pauseMenu = MenuManager.Instance.GetMenu<PauseMenu>();
            // The pause menu is left open while it is showing a prompt.
            if (pauseMenu != null && pauseMenu.gameObject.activeSelf && !pauseMenu.ShowingPrompt)
            {
                PauseMenu.Hide(MenuAnimator.EAnimation.NoOverride);
            }

            m_ShipSunkBanner.gameObject.SetActive(true);
            _EnterBanner();
        }
   
        public void OnUpdate()
        {
           
        }

        private void _EnterBanner()
        {
            // dt runs from 1 to 0 over 0.5 s. The lines grow from zero to m_LineWidth, and the
            // background moves from its start offset to x = 0. For example, at dt 0.5 the lines
            // are 300 wide.
            LeanTween.value(m_ShipSunkBanner.gameObject, 1, 0, 0.5f).setOnUpdate((float dt) =>
            {
                foreach (Image line in m_ShipSunkBanner.Lines)
                {
                    line.rectTransform.sizeDelta = new Vector2((1 - dt) * m_LineWidth, line.rectTransform.sizeDelta.y);
                }
                m_ShipSunkBanner.BannerBackground.transform.localPosition = new Vector3(dt * m_BannerStartOffset, m_BannerBackgroundStartPos.y, m_BannerBackgroundStartPos.z);
            })
            .setOnComplete(() =>
            {
                _MoveLabel();
            });
        }

        private void _MoveLabel()
        {
            LeanTween.value(m_ShipSunkBanner.gameObject, 0, 1, 1.5f).setOnUpdate((float dt) =>
            {
                float m_LabelCurrentOffset = Mathf.Lerp(m_LabelStartOffset, m_LabelEndOffset, dt);
                foreach (Image line in m_ShipSunkBanner.Lines)
                {
                    // Over 1.5 s the lines widen by up to 35 units beyond m_LineWidth, while the
                    // label lerps from its start offset to its end offset.
                    line.rectTransform.sizeDelta = new Vector2(m_LineWidth, line.rectTransform.sizeDelta.y ) + Vector2.right * dt * 35;
                }
      
                m_ShipSunkBanner.Label.transform.localPosition = Vector3.right * m_LabelCurrentOffset;
            })
            .setOnComplete(() =>
            {
                _ExitBanner();
            });
        }
        
        private void _ExitBanner()
        {
            Vector3 labelStartPos = m_ShipSunkBanner.Label.transform.localPosition;
            // Over 0.25 s the lines shrink to zero width and fade from white to transparent along
            // with the background. Meanwhile the label moves from where it stopped to one screen
            // width right. The banner object is destroyed at the end.
            LeanTween.value(m_ShipSunkBanner.gameObject, 0, 1, 0.25f).setOnUpdate((float dt) =>
            {
                Color color = Color.Lerp(Color.white, new Color(1,1,1,0), dt);
                foreach (Image line in m_ShipSunkBanner.Lines)
                {
                    line.rectTransform.sizeDelta = new Vector2((1 - dt) * m_LineWidth, line.rectTransform.sizeDelta.y);
                    line.color = color;
                }
                m_ShipSunkBanner.BannerBackground.color = color;
                m_ShipSunkBanner.Label.transform.localPosition = Vector3.Lerp(labelStartPos, Vector3.right * m_BannerEndOffset, dt);
            })
            .setOnComplete(() =>
            {
                GameObject.Destroy(m_ShipSunkBanner.gameObject);
            });
        }
    }
}
