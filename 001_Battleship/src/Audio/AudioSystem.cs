/*
 * Plays the game's music and sound effects through two audio sources, one for music and one for
 * effects, and looks clips up by enum in two serialized tables. Start subscribes to user setting
 * changes, applies the saved volumes, starts the frontend track and applies the mute flags. Queued
 * effects wait until the effects source is idle, and Update then plays them one per frame. When
 * interrupting is off and the source is busy, an effect plays on a temporary clone of the effects
 * source, which a coroutine destroys once it falls silent. Fades run as coroutines on a shared
 * executor.
 */
using UnityEngine;
using FENLEREN;
using FENLEREN.Utils;
using System.Collections.Generic;
using System;
using System.Collections;
using FENLEREN.Debugging;

namespace Battleship.Audio
{
    /// <summary>
    /// One table entry: an enum id, its clip, and the volume it plays at as a one-shot. It is
    /// serializable so the tables can be filled in the inspector.
    /// </summary>
    [System.Serializable]
    public struct SAudioFile
    { 
        public EAudioFile Name;
        public AudioClip Clip; 
        public float Volume;
    }

    /// <summary>
    /// Which table an id resolves in depends only on the serialized arrays, not on the value here.
    /// </summary>
    public enum EAudioFile
    {
        // Music
        MusicFrontend = 0,
        MusicInGame = 1,

        // SFX
        SoundCountdown3 = 2,
        SoundCountdown5 = 3,
        SoundAddEnergy = 4,
        SoundBattleFeedbackBannerTransition = 5,
        SoundButtonAbilityPress = 6,
        SoundButtonBackwardsPress = 7,
        SoundButtonCancelPress = 8,
        SoundButtonConfirmationPress = 9,
        SoundButtonGeneralPress = 10,
        SoundButtonReadyPress = 11,
        SoundCarouselTicker = 12,
        SoundCollectingMedals = 13,
        SoundCommandersBannerSlidingDown = 14,
        SoundFiringAirstrike = 15,
        SoundFiringBomb = 16,
        SoundFiringProjectiles = 17,
        SoundFiringShot = 18,
        SoundFiringSurgicalStrike = 19,
        SoundFiringTorpedo = 20,
        SoundLoseSadness = 21,
        SoundMineExploding = 22,
        SoundMissWaterSplash = 23,
        SoundMissionBarCompleted = 24,
        SoundMissionBarIncreasing = 25,
        SoundMissionReplacement = 26,
        SoundOpponentsGridSwitching = 27,
        SoundPegPlacement = 28,
        SoundPickingShip = 29,
        SoundPlacingMineAbility = 30,
        SoundPlacingShip = 31,
        SoundRankBadgeAppearing = 32,
        SoundRankBadgeSwitching = 33,
        SoundRankNumberChanging = 34,
        SoundRankStarAddedToBadge = 35,
        SoundRankUpCelebration = 36,
        SoundRearrangeShipsScramble = 37,
        SoundResultsDrumRoll = 38,
        SoundRotatingShip = 39,
        SoundScoreCounterWinner = 40,
        SoundScoreLoser = 41,
        SoundScoreWinner = 42,
        SoundShipDestroyed = 43,
        SoundShipHit = 44,
        SoundWinCelebration = 45,
        SoundSonarScanning = 46,
        SoundCoinToss = 47,
        SoundLoseSadness2 = 48,
        SoundWinCelebration2 = 49,
        SoundFiringBombardment = 50,
        SoundFiringArchers = 51,
        SoundFiringSalvo = 52
    }

	public class AudioSystem : Singleton<AudioSystem> 
	{
        #region Serialized Fields
        /// <summary>
        /// Searched by _GetClipById, StopAudioFile and both PlayAudioFile lookups. Start plays
        /// music only when this table has entries.
        /// </summary>
        [SerializeField]
        private SAudioFile[] m_MusicFiles = null;

        [SerializeField]
        private SAudioFile[] m_SoundEffects = null;

        [SerializeField]
        private AudioSource m_Music = null;

        [SerializeField]
        private AudioSource m_SFX = null;
        #endregion

        #region Member Fields
        /// <summary>
        /// Effects waiting for the effects source to stop playing. QueueSoundEffect adds to it and
        /// Update drains it one per frame in order. Duplicate ids are kept.
        /// </summary>
        private Queue<EAudioFile>   m_QueuedEffects = new Queue<EAudioFile>();

        public AudioSource MusicAudioSource
        {
            get{ return m_Music; }
        }
        #endregion

        #region MonoBehaviour Methods
        private void Start()
        {
            // Keeps the mute flags in step with later settings changes through _Refresh.
            AppController.Instance.User.OnSettingsChanged += OnSettingsChanged;
            SetMusicVolume(AppController.Instance.User.gameSettings.musicVolume);
            SetSFXVolume(AppController.Instance.User.gameSettings.sfxVolume);

            // With an empty music table there is no track to start.
            if (m_MusicFiles.Length > 0)
            {
                m_Music.clip = _GetClipById(EAudioFile.MusicFrontend);
                m_Music.Play();
            }

            _Refresh();
        }
        #endregion

        #region Public Methods
        public void SetMusicVolume(float volume)
        {
            m_Music.volume = volume;
        }

        public void SetSFXVolume(float volume)
        {
            m_SFX.volume = volume;
        }

        public float GetMusicVolume()
        {
            return m_Music.volume;
        }

        public float GetSFXVolume()
        {
            return m_SFX.volume;
        }
        #endregion
        private void _Refresh()
        {
            // Muting uses a separate on/off flag, so the stored volume survives a mute and unmute.
            m_Music.mute = !AppController.Instance.User.gameSettings.music;
            m_SFX.mute = !AppController.Instance.User.gameSettings.sfx;
        }
        public void OnSettingsChanged()
        {
            _Refresh();
        }


        /// <summary>
        /// Plays only ids found in the music table and returns silently otherwise; fadeOutIn is not
        /// read. Because it goes through PlayAudioFile by id, an id that also has an effects entry
        /// plays that effect as well.
        /// </summary>
        public void PlayMusic(EAudioFile file, 
                              bool fadeOutIn = true)
        { 
            var audioFile = _GetClipById(file);
            if (audioFile == null)
            {
                return;
            }

            PlayAudioFile(file, true);            
        }

        /// <summary>
        /// If the effects source is busy, the id waits in the queue; otherwise it plays at once,
        /// interrupting.
        /// </summary>
        public void QueueSoundEffect(EAudioFile file)
        {
            if (m_SFX.isPlaying)
            {
                m_QueuedEffects.Enqueue(file);
            } else
            {
                PlayAudioFile(file, true);
            }
        }

        private void Update()
        {
            // Takes at most one queued effect per frame, and only while the source reports it is
            // not playing.
            if (!m_SFX.isPlaying && m_QueuedEffects.Count > 0)
            {
                PlayAudioFile(m_QueuedEffects.Dequeue(), true);
            }
        }

        /// <summary>
        /// Plays a given table entry directly. With music true, it replaces and restarts the music
        /// clip. Otherwise it plays a one-shot at the entry's volume. If the effects source is busy
        /// and interrupting is off, the one-shot goes to a clone of the effects source parented
        /// here, and _DestroyOnEnd removes the clone once it stops.
        /// </summary>
        public void PlayAudioFile(SAudioFile file, 
                                  bool interruptPlaying = true,
                                  bool music = false)
        {
            if(music)
            {
                m_Music.clip = file.Clip;
                m_Music.Play();
            } else 
            {
                if(m_SFX.isPlaying && !interruptPlaying)
                {
                    GameObject go = Instantiate(m_SFX.gameObject, this.transform);
                    AudioSource audioSource = go.GetComponent<AudioSource>();
                     
                    audioSource.PlayOneShot(file.Clip, file.Volume);

                    CoroutineExecutor.Instance.StartRoutine(_DestroyOnEnd(audioSource));

                    M.Log("AudioSystem", Time.time + " playing sound in sync: " + file.ToString());
                }
                else
                {
                    M.Log("AudioSystem", Time.time + " playing sound: " + file.ToString());

                    m_SFX.PlayOneShot(file.Clip, file.Volume);
                }
            }            
        }

        /// <summary>
        /// Stops music only if the music source is playing and its clip matches the id's music
        /// entry. The effects source is stopped only if an effects entry was found and the source's
        /// clip is that clip or null.
        /// </summary>
        public void StopAudioFile(EAudioFile file)
        {
            AudioClip clip = null;

            if(m_Music.isPlaying)
            {
                for (int i = 0; i < m_MusicFiles.Length; ++i)
                {
                    if (m_MusicFiles[i].Name == file)
                    {
                        clip = m_MusicFiles[i].Clip;
                        break;
                    }
                }

                if(m_Music.clip == clip)
                {
                    m_Music.Stop();

                    M.Log("AudioSystem", Time.time + " stopped music: " + file.ToString());
                }
            }

            if(m_SFX.isPlaying)
            {
                for (int i = 0; i < m_SoundEffects.Length; ++i)
                {
                    if (m_SoundEffects[i].Name == file)
                    {
                        clip = m_SoundEffects[i].Clip;
                        break;
                    }
                }

                if(clip != null)
                {
                    // One-shots do not set the source's clip field, so a null clip also counts as
                    // a match.
                    if(m_SFX.clip == clip || m_SFX.clip == null)
                    {
                        m_SFX.Stop();
                        M.Log("AudioSystem", Time.time + " stopped sfx: " + file.ToString());
                    }                    
                }
            }
        }

        /// <summary>
        /// Searches both tables and returns the last clip found, or null when the id is in neither.
        /// A music match replaces and restarts the music source. An effects match plays a one-shot,
        /// on a clone when the source is busy and interrupting is off. The loops never break, so
        /// duplicate entries play more than once.
        /// </summary>
        public AudioClip PlayAudioFile(EAudioFile file, bool interruptPlaying = true)
        {
            AudioClip audioFileToPlay = null;

            for (int i = 0; i < m_MusicFiles.Length; ++i)
            {
                if (m_MusicFiles[i].Name == file)
                {
                    audioFileToPlay = m_MusicFiles[i].Clip;
                    m_Music.clip = audioFileToPlay;
                    m_Music.Play();
                }
            }

            for (int i = 0; i < m_SoundEffects.Length; ++i)
            {
                if (m_SoundEffects[i].Name == file)
                {
                    audioFileToPlay = m_SoundEffects[i].Clip;

                    if(m_SFX.isPlaying && !interruptPlaying)
                    {
                        GameObject go = Instantiate(m_SFX.gameObject, this.transform);
                        AudioSource audioSource = go.GetComponent<AudioSource>();
                        audioSource.PlayOneShot(audioFileToPlay, m_SoundEffects[i].Volume);

                        CoroutineExecutor.Instance.StartRoutine(_DestroyOnEnd(audioSource));

                        M.Log("AudioSystem", Time.time + " playing sound in sync: " + file.ToString());
                    }
                    else
                    {
                        M.Log("AudioSystem", Time.time + " playing sound: " + file.ToString());

                        m_SFX.PlayOneShot(audioFileToPlay, m_SoundEffects[i].Volume);
                    }
                }
            }

            return audioFileToPlay;
        }

        /// <summary>
        /// Scans one table and keeps the last matching entry; index tracks the foreach position.
        /// With no match, it returns a default entry with a null clip and zero volume.
        /// </summary>
        public SAudioFile GetAudioFile(EAudioFile file, bool music = false)
        {
            SAudioFile audio = new SAudioFile();
            int index = 0;
            foreach (var sound in (music ? m_MusicFiles : m_SoundEffects))
            {
                if (sound.Name == file)
                {
                    audio = music ? m_MusicFiles[index] : m_SoundEffects[index];                    
                }
                index += 1;
            }

            return audio;
        }

        /// <summary>
        /// Runs on the shared executor rather than on this component; cb fires once the target
        /// volume is set.
        /// </summary>
        public void FadeMusicToValue(float targetValue, float duration, 
                                     System.Action cb = null)
        {
            CoroutineExecutor.Instance.StartCoroutine(_FadeToVolumeRoutine(m_Music, targetValue, duration, cb));
        }

        public void FadeToMusicClip(EAudioFile targetFile, 
                                    float fadeOutDuration,
                                    float fadeOutTargetVolume, 
                                    float fadeInDuration,
                                    float fadeInTargetVolume)
        {
            CoroutineExecutor.Instance.StartCoroutine(_FadeBetweenClips(m_Music, targetFile, fadeOutDuration, fadeOutTargetVolume, fadeInDuration, fadeInTargetVolume));
        }

        // PRIVATE METHODS
        private IEnumerator _FadeBetweenClips(AudioSource source, EAudioFile targetFile, 
                                              float fadeOutDuration, float fadeOutTargetVolume, 
                                              float fadeInDuration, float fadeInTargetVolume)
        {
            // Fade current music out
            yield return CoroutineExecutor.Instance.StartCoroutine(_FadeToVolumeRoutine(source, fadeOutTargetVolume, fadeOutDuration));

            // Change clip and begin playing
            PlayMusic(targetFile);

            // Fade in new clip.
            yield return CoroutineExecutor.Instance.StartCoroutine(_FadeToVolumeRoutine(source, fadeInTargetVolume, fadeInDuration));
        }

        /// <summary>
        /// Moves the volume linearly so the whole gap is covered in duration seconds. Example: from
        /// 1.0 to 0.2 over 2 s gives a delta of -0.4 per second, about -0.0067 per frame at 60 fps.
        /// The sign of delta picks which comparison ends the loop, and the volume is then snapped
        /// to the target to remove overshoot. An equal volume or a zero duration finishes at once
        /// and still calls cb.
        /// </summary>
        private IEnumerator _FadeToVolumeRoutine(AudioSource source, float targetVolume, 
                                                 float duration, System.Action cb = null)
        {
            if (source.volume == targetVolume)
            {
                if (cb != null) cb();
                yield break;
            }
            else
            {
                if (duration == 0)
                {
                    source.volume = targetVolume;
                    if (cb != null) cb();
                    yield break;
                }

                float delta = (targetVolume - source.volume) / duration;
                while ((delta < 0 && source.volume > targetVolume) ||
                        (delta >= 0 && targetVolume > source.volume))
                {
                    source.volume += delta * Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                // Ensure its set
                source.volume = targetVolume;

                if (cb != null)
                {
                    cb();
                }
            }
        }

        /// <summary>
        /// Polls every 0.1 s and destroys the clone's object once its source stops playing.
        /// </summary>
        private IEnumerator _DestroyOnEnd(AudioSource source)
        {
            while (source.isPlaying)
            {
                yield return new WaitForSeconds(0.1f);
            }

            GameObject.Destroy(source.gameObject);
        }

        /// <summary>
        /// Searches only the music table and returns the first match, or null.
        /// </summary>
        private AudioClip _GetClipById(EAudioFile id)
        {
            for (int i = 0; i < m_MusicFiles.Length; ++i)
            {
                if (m_MusicFiles[i].Name == id) return m_MusicFiles[i].Clip;
            }

            return null;
        }

        /// <summary>
        /// Steps the volume by speed in the given direction (1 or -1), clamps it at the target, and
        /// reschedules itself every 0.1 s until the volume equals the target.
        /// </summary>
        private void Fade(AudioSource source, float speed, float targetVolume, int direction)
        {
            if (source.volume != targetVolume)
            {
                source.volume += speed * (float)direction;

                if (direction == 1)
                {
                    if (source.volume > targetVolume)
                    {
                        source.volume = targetVolume;
                    }
                }

                if (direction == -1)
                {
                    if (source.volume < targetVolume)
                    {
                        source.volume = targetVolume;
                    }
                }

                CoroutineExecutor.Instance.DelayedExecute(() =>
                {
                    Fade(source, speed, targetVolume, direction);
                }, 0.1f);
            }
        }
    }
}
