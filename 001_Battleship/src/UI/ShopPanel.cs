using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
    /// <summary>
    /// Has no behaviour yet; tabs only fetch it from their panel.
    /// </summary>
    public class ShopPanel : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
