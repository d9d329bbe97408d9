namespace Battleship.UI
{
    /// <summary>
    /// Marks an entry of a shop panel.
    /// </summary>
    public interface IShopItem
    {
    }
}
