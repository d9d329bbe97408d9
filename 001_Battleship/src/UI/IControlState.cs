namespace Battleship.UI
{
    /// <summary>
    /// A control whose look follows a set of state flags. The int is a value of the implementer's
    /// own StateFlags enum.
    /// </summary>
    public interface IControlState
    {
        void SetFlag(int enumIndex);
        void UnsetFlag(int enumIndex);
        void SetSelected(bool state);
    }
}
