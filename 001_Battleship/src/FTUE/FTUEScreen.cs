/*
 * Popup view for a tutorial lesson. Init sets the localized title and description terms and can
 * clone a focus object into the popup layer. Start then wires up the dismiss button. Dismissing
 * removes the clone, tells FTUEController the lesson was seen and destroys the popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using FENLEREN;


namespace Battleship.FTUE
{
	public class FTUEScreen : MonoBehaviour
	{

		[SerializeField]
		private Button m_Button;
		public Button Button { get { return m_Button; } }
		[SerializeField]
		private TextMeshProUGUI m_Title;
		[SerializeField]
		private TextMeshProUGUI m_Text;
        [SerializeField]
        private RectTransform m_Screen;
        public RectTransform Screen { get { return m_Screen; } }
        [SerializeField]
        private GameObject m_ControllerAccept;

		private EFTUEIds m_Id;
		private Transform m_FocusObject;
        private Transform m_FocusClone;

        private Localize m_Localize;

		/// <summary>
		/// Must run before SetTerm is used, since SetTerm writes to the Localize component fetched
		/// here from the text.
		/// </summary>
		public virtual void Init(EFTUEIds lesson, string titleTerm, string term, Transform focusObject)
		{
			m_Localize = m_Text.GetComponent<Localize>();
			m_Id = lesson;
			m_FocusObject = focusObject;
			if (m_Title != null)
			{
				Localize titleLocalize = m_Title.GetComponent<Localize>();
				if (titleLocalize != null)
				{
					titleLocalize.Term = titleTerm;
				}
			}

			SetTerm(term);

		    if (m_FocusObject != null)
		    {
                // The clone is moved under the screen's parent at sibling index 1, so it draws
                // after the first sibling and before any later ones.
                m_FocusClone = Instantiate(focusObject, focusObject.parent);
                m_FocusClone.transform.SetParent(m_Screen.parent);
                m_FocusClone.transform.SetSiblingIndex(1);
            }
		}

		public void SetTerm(string term)
		{
			m_Localize.Term = term;
		}

		// Use this for initialization
		void Start()
		{
			m_Button.onClick.AddListener(OnDismiss);

		    if (m_FocusClone != null)
		    {
		        // A click on the clone first runs the real focus object's button handlers, then
		        // dismisses the lesson.
		        if (m_FocusClone.GetComponent<Button>() != null)
		        {
                    m_FocusClone.GetComponent<Button>().onClick.AddListener(() => {
                        m_FocusObject.GetComponent<Button>().onClick.Invoke();
                        OnDismiss();
                    });
                }
            }
		}

        public void OnDismiss()
		{
            if (m_FocusClone != null)
            {
                Destroy(m_FocusClone.gameObject);
            }
            FTUEController.Instance.Dismissed(m_Id);
			Destroy(gameObject);
		}
	}
}
