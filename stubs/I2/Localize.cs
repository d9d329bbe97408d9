// Stands in for I2 Localization's Localize component: puts the translation of its term (parameters
// applied) into the text component on its GameObject (TextMeshPro or UI Text).
using TMPro;
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		string m_Term = "";

		public string Term
		{
			get { return m_Term; }
			set { SetTerm(value); }
		}

		public void SetTerm(string primary)
		{
			m_Term = primary;
			OnLocalize();
		}

		public void OnLocalize()
		{
			if (string.IsNullOrEmpty(m_Term)) return;
			string translation;
			LocalizationManager.TryGetTranslation(m_Term, out translation, applyParameters: true);
			var tmp = GetComponent<TMP_Text>();
			if (tmp != null) { tmp.text = translation; return; }
			var uiText = GetComponent<UnityEngine.UI.Text>();
			if (uiText != null) uiText.text = translation;
		}

		void OnEnable()
		{
			if (!LocalizationManager.s_Localizers.Contains(this)) LocalizationManager.s_Localizers.Add(this);
			OnLocalize();
		}

		void OnDisable()
		{
			LocalizationManager.s_Localizers.Remove(this);
		}
	}
}
