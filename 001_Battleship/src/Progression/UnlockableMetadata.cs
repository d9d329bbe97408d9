/*
 * Editor-created asset pairing an unlockable id with the player level at which ProgressionSystem
 * treats it as unlocked.
 */
using UnityEngine;

namespace Battleship.Progression
{
    [CreateAssetMenu(fileName = "Unlockable", menuName = "BS Unlockable", order = 0)]
    public class UnlockableMetadata : ScriptableObject
    {
        public string unlockable_id;
        public int unlock_level;

        public string GetUnlockableId() { return unlockable_id; }
        public int GetUnlockLevel() { return unlock_level; }
    }

}
