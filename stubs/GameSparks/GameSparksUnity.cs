// Stand-in for the GameSparks Unity SDK's GameSparksUnity component (global namespace): on Start it
// connects the game's client (GSClient.Default) to the in-process service, raising
// GameSparksAvailable(true); each Update it pumps every client, so answers and messages reach
// the game on the engine's frame loop, one frame after they were sent.
using GameSparks.StandIn;
using UnityEngine;

public class GameSparksUnity : MonoBehaviour
{
    void Start() => GSClient.Default.Connect();

    void Update() => GSClient.PumpAll();

    /// <summary>Restarts the session with the current settings: the player has to authenticate again.</summary>
    public void Reset() => GSClient.Default.SignOut();
}
