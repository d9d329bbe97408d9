/*
 * Switches between the main shop tabs by selecting the tab whose type matches and deselecting all
 * the others.
 */
namespace Battleship.UI
{
    public class ShopTabControl : TabControl<ShopTabControlEntry>
    {
        public void SelectTab(ShopTabControlEntry.Type tabType)
        {
            foreach(var e in entries)
            {
                SetSelected(e, e.TabType == tabType);
            }
        }

        protected override void SetSelected(ShopTabControlEntry entry, bool isSelected)
        {
            base.SetSelected(entry, isSelected);            
        }

        protected override void AddButtonListener(ShopTabControlEntry entry)
        {
            entry.TabButton.onClick.AddListener(delegate
            {
                // Each button click selects its own entry through the base overload that takes an
                // entry.
                SelectTab(entry);
            });
        }
    }
}
