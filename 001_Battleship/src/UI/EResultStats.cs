namespace Battleship.UI
{
    /// <summary>
    /// Rows of the results screen, in display order. ResultsMenu labels the first seven values
    /// but HitStreak, PlayerResults fills every value but Win; Max counts them.
    /// </summary>
    public enum EResultStats
    {
        ShipsDestroyed,
        Shots,
        Hits,
        Misses,
        Accuracy,
        Score,
        HitStreak,
        Win,
        Max
    }
}
