/*
 * Chooses between global and local gradient application.
 */
namespace UnityEngine.UI.Extensions
{
    public enum GradientMode
    {
        Global , Local
    }
}
