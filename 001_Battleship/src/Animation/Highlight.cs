/*
 * Fades a mesh's tint alpha toward 0.3 every frame while the object is active. Show stores the
 * color and speed, then turns the object on or off. On showing, it resets alpha to zero so each
 * appearance fades in again. Awake must have cached the renderer before Show or Update run.
 */
using UnityEngine;

namespace Battleship.Animation
{
	public class Highlight : MonoBehaviour
	{
        static readonly int materialTintColor = Shader.PropertyToID("_TintColor"); 

		private float m_Alpha;
		private float m_TargetAlpha = 0.3f;
		private float m_Speed = 1.0f;

        private Color m_Color;

		private MeshRenderer m_Renderer;

		private void Awake()
		{
			m_Renderer = GetComponent<MeshRenderer>();
		}

		public void Show(bool show)
		{
            // Orange at zero alpha with speed 1. Only the alpha changes during the fade.
            Show(show, new Color(1, 0.392f, 0, 0), 1);
		}

        public void Show(bool show, Color color, float speed)
        {
            m_Color = color;
            m_Speed = speed;

            gameObject.SetActive(show);

            if(show)
            {
                m_Alpha = 0;
                _SetAlpha(m_Alpha);
            }
        }

        private void _SetAlpha(float a)
        {
            Color c = m_Color;
            c.a = a;
            m_Renderer.material.SetColor(materialTintColor, c);
        }

		private void Update()
		{
			// Lerp moves a fraction of the remaining gap each frame, so alpha eases toward 0.3 and
			// slows down as it gets close.
			m_Alpha = Mathf.Lerp(m_Alpha, m_TargetAlpha, Time.deltaTime * m_Speed);
            _SetAlpha(m_Alpha);
		}
	}
}
