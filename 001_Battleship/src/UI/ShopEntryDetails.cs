using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FENLEREN;
using FENLEREN.Purchasing;
using Battleship.Data.Descriptor;

namespace Battleship.UI
{
    /// <summary>
    /// Has no behaviour; the unused Start and Update do nothing.
    /// </summary>
    public class ShopEntryDetails : MonoBehaviour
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
