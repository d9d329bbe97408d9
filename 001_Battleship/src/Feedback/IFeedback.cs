/*
 * Feedback with start, per-update and end hooks and a finished check.
 */
namespace Battleship.Feedback
{
    public interface IFeedback
    {
        void OnStart();
        void OnUpdate();
        void OnEnd();
        bool IsFinished();
    }
}
