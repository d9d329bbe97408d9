/*
 * Makes child Toggles mutually exclusive. Each child reports its name on press, and the group
 * turns on only the toggle with that name.
 */
using UnityEngine;

namespace Battleship.UI
{
    public class ToggleGroup : MonoBehaviour
    {
        private Toggle[] m_ToggleButtons;

        public bool ToggleOnSelect = true;

        private void Awake()
        {
            // true includes inactive children. Setting ToggleGroup switches each Toggle to radio
            // behaviour.
            m_ToggleButtons = GetComponentsInChildren<Toggle>(true);
            for(int i = 0; i < m_ToggleButtons.Length; i++)
            {
                m_ToggleButtons[i].OnValueChanged.AddListener(_OnToggleButtonPressed);
                m_ToggleButtons[i].ToggleGroup = this;
            }
        }

        private void _OnToggleButtonPressed(string toggleName)
        {
            for (int i = 0; i < m_ToggleButtons.Length; i++)
            {
                // Matching is by GameObject name, so children sharing a name would stay on
                // together.
                m_ToggleButtons[i].IsOn = toggleName.Equals(m_ToggleButtons[i].name);
            }
        }
       
    }
}
