/*
 * Internal score stat kinds; NumStats follows the four stats and equals their count.
 */
namespace Battleship.Prototyping
{
    internal enum EScoreStat
    {
        Turns = 0,
        Accuracy = 1,
        Bonus = 2,
        ShipsDestroyed = 3,
        NumStats = 4,
    }
}
