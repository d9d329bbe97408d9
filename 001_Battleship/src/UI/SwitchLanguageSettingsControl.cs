/*
 * Language picker that builds one Toggle per language name, wires them into a wrap-around
 * left/right navigation ring, and links itself up and down to two neighbouring controls. The
 * toggle GameObject name is the language string; it is both the dictionary key and the value
 * Toggle passes to _OnEntrySelected. Picking a new entry sets I2 Localization's CurrentLanguage
 * and then re-reads every label's translation. Init can be called again: _CleanUp first destroys
 * the toggles from the previous call.
 */
using System.Collections;
using System.Collections.Generic;
using FENLEREN.Debugging;
using FENLEREN.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class SwitchLanguageSettingsControl : Selectable
    {
        [Header("Language Settings")]
        [SerializeField]
        private Toggle m_LanguageEntryPrefab;
        [SerializeField]
        private Transform m_LanguageEntryParent;

        [Header("Navigation Setup")]
        [SerializeField]
        private Selectable OnNavigationUpSelectable;
        [SerializeField]
        private Selectable OnNavigationDownSelectable;

        private Dictionary<string, Toggle> m_LanguagesDict;

        private string m_CurrentEntryName;

        private List<string> m_Languages;

        /// <summary>
        /// Scratch reference reused by Init, _GetEntry and _RefreshEntryLabels; any call to
        /// _GetEntry overwrites it.
        /// </summary>
        private Toggle m_LanguageEntry;

        private Coroutine m_ControlRoutine;

        /// <summary>
        /// Enumerator over the dictionary values, kept so _RefreshEntryLabels and _CleanUp can walk
        /// all toggles after Reset.
        /// </summary>
        private IEnumerator m_LangEnum;

        protected override void Start()
        {
            base.Start();

            _SetupNavigation();
        }

        /// <summary>
        /// Navigation is a struct, so each neighbour's navigation is copied, changed and assigned
        /// back; editing the copy alone would have no effect.
        /// </summary>
        private void _SetupNavigation()
        {
            var nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = OnNavigationUpSelectable;
            nav.selectOnDown = OnNavigationDownSelectable;
            navigation = nav;

            if(OnNavigationUpSelectable != null)
            {
                nav = OnNavigationUpSelectable.navigation;
                nav.selectOnDown = this;
                OnNavigationUpSelectable.navigation = nav;
            }

            if(OnNavigationDownSelectable)
            {
                nav = OnNavigationDownSelectable.navigation;
                nav.selectOnUp = this;
                OnNavigationDownSelectable.navigation = nav;
            }
        }

        /// <summary>
        /// The empty override keeps Selectable's own select handling from running for this
        /// container.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
        }

        public void Init(List<string> options, string currentLanguage)
        {
            _CleanUp();

            m_Languages = options;
            m_LanguagesDict = new Dictionary<string, Toggle>();
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = OnNavigationUpSelectable;
            nav.selectOnDown = OnNavigationDownSelectable;
            for(int i = 0; i < m_Languages.Count; i++)
            {
                int iref = i;
                string lang = m_Languages[iref];
                // currentLanguage must appear in options. Otherwise m_CurrentEntryName keeps its
                // earlier value, which is null on the first call and makes TryGetValue throw at
                // the end of Init.
                if (currentLanguage.Equals(lang)) m_CurrentEntryName = lang;

                m_LanguageEntry = Instantiate(m_LanguageEntryPrefab, m_LanguageEntryParent);
                // "English (UK)" becomes "English", so the label key is
                // "Steam/Text/Language_English".
                string langNoPar = lang.Replace("(UK)", "").Trim();
                m_LanguageEntry.name = lang;
                m_LanguageEntry.GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation(string.Format("Steam/Text/Language_{0}", langNoPar));
                m_LanguageEntry.OnValueChanged.AddListener(_OnEntrySelected);
                // Dictionary.Add throws ArgumentException if options holds the same language
                // twice.
                m_LanguagesDict.Add(m_LanguageEntry.name, m_LanguageEntry);

                //Setup Navigation
                if(i == 0)
                    _GetEntry(m_Languages[i]).navigation = nav;

                // Each entry's left points to the previous entry, and the previous entry's right
                // points back to it; up and down always go to the outer selectables.
                if (i > 0)
                {
                    Navigation entryNav = nav;
                    entryNav.selectOnLeft = _GetEntry(m_Languages[i-1]);
                    _GetEntry(m_Languages[i]).navigation = entryNav;

                    entryNav = _GetEntry(m_Languages[i - 1]).navigation;
                    entryNav.selectOnRight = _GetEntry(m_Languages[i]);
                    _GetEntry(m_Languages[i - 1]).navigation = entryNav;
                }
                // The ring closes by linking the last entry and the first. With a single language,
                // that entry's left and right both point to itself.
                if(i == m_Languages.Count - 1)
                {
                    Navigation wrapNav = _GetEntry(m_Languages[0]).navigation;
                    wrapNav.selectOnLeft = _GetEntry(m_Languages[i]);
                    _GetEntry(m_Languages[0]).navigation = wrapNav;

                    wrapNav = _GetEntry(m_Languages[i]).navigation;
                    wrapNav.selectOnRight = _GetEntry(m_Languages[0]);
                    _GetEntry(m_Languages[i]).navigation = wrapNav;
                }
            }
            m_LanguageEntry = null;
            m_LangEnum = m_LanguagesDict.Values.GetEnumerator();
            m_LangEnum.Reset();

            // The IsOn setter only swaps the sprite and raises no event, so marking the current
            // language does not switch language.
            _GetEntry(m_CurrentEntryName).IsOn = true;
        }

        private void _RefreshEntryLabels()
        {
            m_LangEnum.Reset();
            while(m_LangEnum.MoveNext())
            {
                m_LanguageEntry = m_LangEnum.Current as Toggle;
                string langNoPar = m_LanguageEntry.name.Replace("(UK)", "").Trim();
                m_LanguageEntry.GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation(string.Format("Steam/Text/Language_{0}", langNoPar));
            }
        }

        /// <summary>
        /// Re-picking the current entry does nothing. The language is switched before the labels
        /// are refreshed, so the translation lookups run after the change.
        /// </summary>
        private void _OnEntrySelected(string entryName)
        {
            if (entryName.Equals(m_CurrentEntryName)) return;
            _SelectLanguage(entryName);

            _SetSelected(entryName);

            _RefreshEntryLabels();
        }

        private void _SetSelected(string entryName)
        {   
            m_CurrentEntryName = entryName;
            M.Log(this.GetType().Name, "Selected " + entryName);
        }

        private void _SelectLanguage(string language)
        {
            I2.Loc.LocalizationManager.CurrentLanguage = language;
        }

        private Toggle _GetEntry(string entryName)
        {
            m_LanguageEntry = null;
            m_LanguagesDict.TryGetValue(entryName, out m_LanguageEntry);
            return m_LanguageEntry;
        }

        private void _CleanUp()
        {
            // Null on the first Init, so there is nothing to destroy then.
            if(m_LanguagesDict != null)
            {
                m_LangEnum.Reset();
                while(m_LangEnum.MoveNext())
                {
                    Destroy(((Toggle)m_LangEnum.Current).gameObject);
                }
                m_LanguagesDict.Clear();
                m_LanguagesDict = null;
            }
        }
    }
}
