/*
 * Sprite-swapping Selectable toggle that acts on pointer release. It reports changes as the
 * GameObject's name, which ToggleGroup and the language picker use as an identifier. The IsOn
 * setter only redraws; raising OnValueChanged and playing the press sound happen only in _OnPress.
 */
using System;
using FENLEREN;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FENLEREN.UI;
using Battleship.Audio;

namespace Battleship.UI
{
    [RequireComponent(typeof(Image))]
    public class Toggle : Selectable
    {
        [Serializable]
        [SerializeField]
        public class ToggleEvent : UnityEvent<string> { }

        public ToggleGroup ToggleGroup;

        [SerializeField]
        private bool m_IsOn;

        [SerializeField]
        private Sprite m_OnSprite;
        [SerializeField]
        private Sprite m_OffSprite;

        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public bool IsOn
        {
            get { return m_IsOn; }
            set { m_IsOn = value; _UpdateState(); }
        }

        public ToggleEvent OnValueChanged { get { return m_OnValueChanged; } }

        protected override void Awake()
        {
            base.Awake();
            targetGraphic = GetComponent<Image>();
            _UpdateState();
        }

        /// <summary>
        /// Inside a group it behaves like a radio button: pressing an already-on toggle does
        /// nothing, with no event and no sound. Without a group each press flips the state.
        /// </summary>
        private void _OnPress()
        {
            if(ToggleGroup != null)
            {
                if(!IsOn)
                {
                    IsOn = true;
                    if(m_OnValueChanged != null)
                    {
                        m_OnValueChanged.Invoke(name);
                    }

                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true);
                }
            }
            else
            {
                IsOn = !IsOn;
                if (m_OnValueChanged != null)
                {
                    m_OnValueChanged.Invoke(name);
                }

                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true);
            }
        }

        /// <summary>
        /// targetGraphic is set to this object's Image in Awake; RequireComponent ensures one
        /// exists.
        /// </summary>
        private void _UpdateState()
        {
            ((Image)targetGraphic).sprite = m_IsOn ? m_OnSprite : m_OffSprite;
        }

        /// <summary>
        /// base runs first so Selectable updates its pressed state before the toggle reacts.
        /// </summary>
        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _OnPress();
        }
    }
}
