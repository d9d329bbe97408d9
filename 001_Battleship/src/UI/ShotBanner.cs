/*
 * Shows a hit or miss banner: a hit uses the first state's color and sprite, a miss uses the
 * second's.
 */
using UnityEngine;

namespace Battleship.UI
{
    public class ShotBanner : TwoStateBanner
    {
        public AnimationCurve animationCurve;

        public override void Init(bool hit, string extra = "")
        {
            // The font material is copied so that changing its outline color does not alter other
            // labels sharing the original.
            Material _m = new Material(m_Label.fontMaterial);
            _m.SetColor("_OutlineColor", hit ? m_FirstStateColor : m_SecondStateColor);
            m_Label.fontMaterial = _m;
            m_Label.text = Utils.GetTranslation(string.Format("Battle/Text/{0}", hit ? "Hit" : "Miss"));

            m_BannerImage.sprite = hit ? m_FirstStateSprite : m_SecondStateSprite;
        }
    }
}
