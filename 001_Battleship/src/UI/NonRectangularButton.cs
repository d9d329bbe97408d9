using UnityEngine.UI;

namespace Battleship.UI
{
    /// <summary>
    /// A button drawn by a shaped image (the shop tabs), which it exposes as targetImage.
    /// </summary>
    public class NonRectangularButton : Button
    {
        public Image targetImage { get { return targetGraphic as Image; } }
    }
}
