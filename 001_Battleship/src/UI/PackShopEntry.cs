/*
 * Declares a pack deal entry type that adds no members to BestDealsShopEntry.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FENLEREN;
using FENLEREN.Purchasing;


namespace Battleship.UI
{
    public class PackShopEntry : BestDealsShopEntry
    {
        
    }
}
