/*
 * Forwards string events raised by an animation clip to OnAnimationEventTriggered subscribers;
 * nothing happens when there are none.
 */
using UnityEngine;

namespace Battleship
{
    public class PlayerBadgeAnimated : MonoBehaviour
    {
        public event System.Action<string> OnAnimationEventTriggered;

        // Called from within the animation
        public void AnimationEventCallback(string type)
        {
            if (this.OnAnimationEventTriggered != null) this.OnAnimationEventTriggered(type);
        }
    }
}
