using UnityEngine;

namespace Battleship.UI.VFX
{
    /// <summary>
    /// A prefab and the id ObjectPoolManager hands out its copies by.
    /// </summary>
    [System.Serializable]
    public class ObjectPoolPair
    {
        public string id;
        public GameObject prefab;
    }
}
