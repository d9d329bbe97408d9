/*
 * Wraps one sound effect as a feedback step. OnStart asks the shared AudioSystem singleton to play
 * the stored file, passing whether it may interrupt audio already playing. IsFinished always
 * returns true, so the step completes without waiting for the sound to end.
 */
namespace Battleship
{
    using Battleship.Audio;
    using Battleship.Feedback;
    using FENLEREN;

    /// <summary>
    /// Feedback to play a sound effect.
    /// </summary>
    public class FeedbackSoundEffect : IFeedback
    {
        private EAudioFile m_File;
        private bool m_InterruptPlaying;

        #region Constructors
        public FeedbackSoundEffect(EAudioFile file, bool interruptPlaying = true)
        {
            this.m_File = file;
            this.m_InterruptPlaying = interruptPlaying;
        }
        #endregion

        #region IFeedback
        public void OnStart()
        {
            Singleton<AudioSystem>.Instance.PlayAudioFile(this.m_File, m_InterruptPlaying);
        }

        public void OnUpdate()
        {
            
        }

        public void OnEnd()
        {

        }

        public bool IsFinished()
        {
            return true;
        }
        #endregion
    }
}
