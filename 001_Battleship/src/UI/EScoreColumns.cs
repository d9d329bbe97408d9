namespace Battleship.UI
{
    /// <summary>
    /// Columns of an OverallTable row: Rank | Commander | Score.
    /// </summary>
    public enum EScoreColumns
    {
        RANK,
        COMMANDER,
        SCORE
    }
}
