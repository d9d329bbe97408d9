/*
 * Plays a configured sound through AudioSystem each time the Button on this object is clicked. The
 * listener is added in Start, so clicks before Start make no sound. Setting interrupt off layers
 * the sound on a clone of the effects source.
 */
using UnityEngine;
using UnityEngine.UI;
using FENLEREN;

namespace Battleship.Audio
{
	[RequireComponent(typeof(Button))]
	public class PlaySoundEffect : MonoBehaviour
	{
        [SerializeField]
        private EAudioFile m_AudioFile = EAudioFile.SoundButtonGeneralPress;

        [SerializeField]
        private bool m_InterruptPlaying = true;

		private UnityEngine.Events.UnityAction m_Action;

		private void Start()
		{
			m_Action = new UnityEngine.Events.UnityAction(_PlaySoundEffect);
			GetComponent<Button>().onClick.AddListener(m_Action);
		}

		private void _PlaySoundEffect()
		{
            AudioSystem.Instance.PlayAudioFile(m_AudioFile, m_InterruptPlaying);
		}
    }
}
