/*
 * Share button that shows a code. SetInteractable toggles the button and dims it to 0.7 alpha.
 * SetLoading hides the code text and puts a single loading icon under the label, then destroys
 * that icon when loading ends. Start always sets the Android icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class ShareButton : MonoBehaviour
	{
		[SerializeField] private Button m_ButtonComponent;
		[SerializeField] private CanvasGroup m_CanvasGroup;
		[SerializeField] private TextMeshProUGUI m_CodeLabel;
		[SerializeField] private Image m_IconImage;
		[SerializeField] private Sprite m_IOSIcon;
		[SerializeField] private Sprite m_AndroidIcon;
		[SerializeField] private LoadingIcon m_LoadingIconPrefab;

		private LoadingIcon m_LoadingIcon;

		private void Start()
		{
			m_IconImage.sprite = m_AndroidIcon;
		}
		
		public void SetInteractable(bool interactable)
		{
			m_ButtonComponent.interactable = interactable;
			m_CanvasGroup.alpha = interactable ? 1.0f : 0.7f;
		}

		public void SetLoading(bool loading)
		{
			m_CodeLabel.enabled = !loading;

			if (loading)
			{
				// An existing icon is reused, so repeated calls with true keep only one instance.
				if (m_LoadingIcon == null)
				{
					m_LoadingIcon = Instantiate(m_LoadingIconPrefab, m_CodeLabel.transform);
				}

				m_LoadingIcon.transform.localScale = Vector3.one * 0.6f;

			}
			else
			{
				if (m_LoadingIcon != null)
				{
					Destroy(m_LoadingIcon.gameObject);
					m_LoadingIcon = null;
				}
			}
		}

		public void SetCode(string code)
		{
			m_CodeLabel.text = code;
		}
	}
}
