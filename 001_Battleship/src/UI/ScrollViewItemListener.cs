/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Battleship.UI
{
    public class ScrollViewItemListener : MonoBehaviour
    {
    }
}
