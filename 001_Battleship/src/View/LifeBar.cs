/*
 * Draws a player's life as a row of Image segments spread along the lower arc of a circular frame,
 * and recolours them as life changes. Init or InitLMDeploy must run first. Either one sizes the
 * segment array, reads the frame radius from the parent RectTransform and makes one segment per
 * point of life through _CreateSegments, which places each segment with _PositionSegment. After
 * that, UpdateLife colours segments by index and GetLastSegments returns the highest-indexed
 * active ones. SetMaxLife grows or shrinks the set and lays out every segment again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    [ExecuteInEditMode]
    public class LifeBar : MonoBehaviour
    {
        /// <summary>
        /// Each segment gets a 10-degree slot, so the whole bar spans 10 degrees per point of max
        /// life.
        /// </summary>
        private const float SEGMENT_ANGLE = 10;

        [SerializeField] private Image m_SegmentPrefab = null;
        [SerializeField] private Transform m_SegmentContainer = null;

        public Color ActiveColor;
        public Color InactiveColor;

        private int m_MaxLife;

        private Image[] m_Segments;
        private float m_FrameRadius;
        private float m_SegmentHeight;
        /// <summary>
        /// Subtracted from the radius to pull segments inside the frame; only Init sets it, and
        /// InitLMDeploy keeps whatever value it already has (0 on a fresh component).
        /// </summary>
        private float m_ShadowCompensation;
        private float m_SegmentScale;
        private bool m_IsOpponent;

        /// <summary>
        /// Opponent frames and inactive frames get smaller segments pulled further inward; e.g. a
        /// non-opponent inactive frame scales a 40-high prefab to 34 and moves segments 19 units
        /// toward the centre.
        /// </summary>
        public void Init(int maxLife, bool activeFrame = false, bool isOpponent = false)
        {
            m_Segments = new Image[maxLife];
            m_MaxLife = maxLife;
            m_IsOpponent = isOpponent;

            if (!m_IsOpponent)
            {
                m_ShadowCompensation = activeFrame ? 0.0f : 19.0f;
                m_SegmentScale = activeFrame ? 1.0f : 0.85f;
            }
            else
            {
                m_ShadowCompensation = activeFrame ? 3.0f : 19.0f;
                m_SegmentScale = activeFrame ? 0.78f : 0.73f;
            }

            // The parent must be a RectTransform or the cast throws; the radius is half the
            // smaller side, e.g. a 300 x 200 frame gives 100.
            Vector2 frameDimensions = ((RectTransform)transform.parent).sizeDelta;
            m_FrameRadius = Mathf.Min(frameDimensions.y, frameDimensions.x) / 2;
            m_SegmentHeight = ((RectTransform)m_SegmentPrefab.transform).sizeDelta.y * m_SegmentScale;

            _CreateSegments();
        }
        
        public void InitLMDeploy(int maxLife)
        {
            m_Segments = new Image[maxLife];
            m_MaxLife = maxLife;
            m_SegmentScale = 1.0f;

            Vector2 frameDimensions = ((RectTransform)transform.parent).sizeDelta;
            m_FrameRadius = Mathf.Min(frameDimensions.y, frameDimensions.x) / 2;
            m_SegmentHeight = ((RectTransform)m_SegmentPrefab.transform).sizeDelta.y * m_SegmentScale;

            _CreateSegments();
        }

        public void UpdateLife(int life)
        {
            for (int i = 0; i < m_Segments.Length; i++)
            {
                // Segments below index life are active and the rest inactive: with 5 segments and
                // life 3, indices 0 to 2 are active and 3 and 4 are inactive.
                m_Segments[i].color = i >= life ? InactiveColor : ActiveColor;
            }            
        }
        
        public Image[] GetLastSegments(int num)
        {
            // Walks from the end, so the result starts with the highest-indexed active segment;
            // with life 3 and num 2 it returns segments 2 then 1, and it returns fewer when not
            // enough are active.
            List<Image> last = new List<Image>();
            for (int i = m_Segments.Length - 1; i >= 0; i--)
            {
                if (m_Segments[i].color == ActiveColor)
                {
                    last.Add(m_Segments[i]);
                }
                if (last.Count == num)
                {
                    break;
                }
			}
            return last.ToArray();
        }

        public void SetMaxLife(int newMaxLife)
        {
            if (newMaxLife == m_MaxLife) { return; }

            // Growing appends new segments at the end, while shrinking destroys segments from the
            // front of the array; every remaining segment is then repositioned for the new count,
            // which also resets its colour to ActiveColor.
            List<Image> segments = new List<Image>(m_Segments);
            int changeInLife = newMaxLife - m_MaxLife;

            if (changeInLife > 0)
            {
                for (int i = 0; i < changeInLife; ++i)
                {
                    Image newSegment = Instantiate(m_SegmentPrefab, m_SegmentContainer);
                    newSegment.name = string.Format("LifeSegment{0}", i);
                    segments.Add(newSegment);
                }
			}
            else if (changeInLife < 0)
            {
                changeInLife = Math.Abs(changeInLife);
                for (int i = 0; i < changeInLife; ++i)
                {
                    Image segment = m_Segments[i];
                    Destroy(segment.gameObject);
                    segments.Remove(segment);
				}
            }

            m_Segments = segments.ToArray();
            m_MaxLife = newMaxLife;

            for (int i = 0; i < m_Segments.Length; ++i)
            {
                _PositionSegment(i, m_Segments[i]);
            }
        }

        private void _CreateSegments()
        {
            for (int i = 0; i < m_MaxLife; ++i)
            {
                Image newSegment = Instantiate(m_SegmentPrefab, m_SegmentContainer);
                _PositionSegment(i, newSegment);
                newSegment.name = string.Format("LifeSegment{0}", i);
                m_Segments[i] = newSegment;
            }
        }

        private void _PositionSegment(int index, Image segment)
        {            
            // With max life 6 the arc is 60 degrees, so index 0 sits at 180 + 60 + 5 = 245 degrees
            // and index 5 at 295, centring the bar on 270, straight below the centre; the +5 puts
            // each segment in the middle of its slot.
            float arcAngle = SEGMENT_ANGLE * m_MaxLife;
            float angleDeg = 180 + (180 - arcAngle) / 2 + 5 + SEGMENT_ANGLE * index;
            float angleRad = Mathf.Deg2Rad * angleDeg;

            Vector2 segmentPosition = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));

            segment.rectTransform.sizeDelta = ((RectTransform)m_SegmentPrefab.transform).sizeDelta * m_SegmentScale;
            // The radius is pulled in by three quarters of a segment height plus the shadow
            // compensation.
            segment.rectTransform.localPosition = segmentPosition * (m_FrameRadius - m_SegmentHeight * 0.75f - m_ShadowCompensation);
            segment.color = ActiveColor;

            // Turns the segment so its up axis points from the segment toward the container's
            // position.
            segment.transform.up = m_SegmentContainer.position - segment.rectTransform.position;
        }
    }
}
