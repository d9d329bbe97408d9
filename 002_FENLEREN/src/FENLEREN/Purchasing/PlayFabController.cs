/*
 * Declares PlayFabController as a Singleton subclass with no members of its own.
 */
using FENLEREN.Debugging;
using UnityEngine;
using UnityEngine.Purchasing;

namespace FENLEREN.Purchasing
{
    public class PlayFabController : Singleton<PlayFabController>
    {
    }
}
