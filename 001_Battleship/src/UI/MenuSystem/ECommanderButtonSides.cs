namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Indices of the arrow buttons beside the commander in CompanionAppSelectCommanderMenu.
    /// </summary>
    public enum ECommanderButtonSides
    {
        Left,
        Right
    }
}
