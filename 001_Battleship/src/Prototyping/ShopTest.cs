/*
 * Builds a test shop: one button per product from the IAP controller, labelled with the product
 * id. Each frame, consumable products show their held count and other products' buttons are
 * disabled once owned.
 */
using System.Collections.Generic;
using FENLEREN;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Prototyping
{
    public class ShopTest : MonoBehaviour
    {
        [SerializeField] private GameObject m_ShopItemPrefab;
        [SerializeField] private GameObject m_ScrollViewContent;

        private List<ProductMetadata> m_Products = new List<ProductMetadata>();
        private List<Button> m_ShopButtons = new List<Button>();

        void Start()
        {
            // Products are fetched once; m_Products and m_ShopButtons share indexes, which Update
            // relies on.
            m_Products = Singleton<IAPController>.Instance.GetProductMetadata();
            for (int i = 0; i < m_Products.Count; ++i)
            {
                Button button = Instantiate(m_ShopItemPrefab, m_ScrollViewContent.transform).GetComponent<Button>();
                string productId = m_Products[i].product_id;
                button.transform.GetChild(0).GetComponent<Text>().text = productId;
                button.onClick.AddListener(() => { });
                m_ShopButtons.Add(button);
            }
        }

        void Update()
        {
            for (int i = 0; i < m_ShopButtons.Count; ++i)
            {
                if (m_Products[i].product_type == ProductType.Consumable)
                {
                    // Rewrites the label every frame so the count follows purchases and use.
                    m_ShopButtons[i].transform.GetChild(0).GetComponent<Text>().text = m_Products[i].product_id + " (" + Singleton<IAPController>.Instance.GetNumConsumables(m_Products[i].consumable_type) + ")";
                }
                else
                {
                    m_ShopButtons[i].interactable = !Singleton<IAPController>.Instance.IsOwned(m_Products[i], false);
                }
            }
        }
    }
}
