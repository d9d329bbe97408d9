/*
 * Product definition stored as a ScriptableObject asset. hasReceipt is written at runtime by
 * receipt validation and read when deciding ownership.
 */
using UnityEngine;

namespace FENLEREN.Purchasing
{
    [CreateAssetMenu(fileName = "Product", menuName = "FENLEREN Product", order = 0)]
    public class ProductMetadata : ScriptableObject
    {
        public string product_id;
        public ProductType product_type;
        public int amount;
        public string consumable_type;
        public bool hasReceipt = false;

        public string GetProductID()
        {
            return product_id;
        }

        public ProductType GetProductType()
        {
            return product_type;
        }

        public int GetAmount()
        {
            // Non-consumables always count as one unit, whatever amount holds.
            if (product_type == ProductType.NonConsumable) return 1;
            return amount;
        }
    }
}
