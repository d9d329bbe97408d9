using UnityEngine;

namespace FENLEREN.UI
{
    /// <summary>
    /// Message box component. The game keeps a reference to one (GameModeButtonController) and has
    /// a button handler taking one (ConnectionManager), but uses none of its members.
    /// </summary>
    public class MessageBox : MonoBehaviour
    {
    }
}
