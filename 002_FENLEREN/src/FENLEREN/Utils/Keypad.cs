using System;
using UnityEngine;

namespace FENLEREN.Utils
{
    /// <summary>
    /// Number pad: each key appends its digit to InputValue, and the "-1" key clears it.
    /// OnKeyPressed is called after every key with the key pressed.
    /// </summary>
    public class Keypad : MonoBehaviour
    {
        private const string k_ClearKey = "-1";

        public Action<string> OnKeyPressed;

        private string m_InputValue = "";
        public string InputValue { get { return m_InputValue; } }

        /// <summary>
        /// Called by the key buttons with their key.
        /// </summary>
        public void PressKey(string key)
        {
            if (key == k_ClearKey)
                m_InputValue = "";
            else
                m_InputValue += key;

            if (OnKeyPressed != null)
                OnKeyPressed(key);
        }
    }
}
