/*
 * Crate kinds keyed to metadata; COUNT follows the four real kinds.
 */
namespace Battleship.Crates
{
    public enum ECRATE
    {
        WOODEN = 0,
        IRON = 1,
        GOLD_ALL = 2,
        GOLD_COMMANDER = 3,
        COUNT = 4,
    }
}
