/*
 * Decides from mission stats and properties whether a mission's condition holds.
 */
namespace Battleship.Missions
{
    public interface IMissionRule
    {
        bool Check(MissionStats stats, MissionPropertiesWrapper args);
    }
}
