/*
 * Declares FeedbackActionMessage in the Battleship namespace; the class has no members.
 */
using UnityEngine;
using UnityEngine.UI;
using Battleship;
using Battleship.UI;

namespace Battleship
{
    public class FeedbackActionMessage
    {
    }
}
