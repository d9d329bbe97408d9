// Stand-in for the GameSparks Unity SDK's GameSparks.Core.GS (the static front of the game's
// connection, bound to GSClient.Default) and the global GameSparksSettings.
using System;
using GameSparks.StandIn;

namespace GameSparks.Core
{
    public static class GS
    {
        public static bool Available => GSClient.Default.Available;
        public static bool Authenticated => GSClient.Default.Authenticated;

        public static event Action<bool> GameSparksAvailable
        {
            add => GSClient.Default.GameSparksAvailable += value;
            remove => GSClient.Default.GameSparksAvailable -= value;
        }

        public static event Action<string> GameSparksAuthenticated
        {
            add => GSClient.Default.GameSparksAuthenticated += value;
            remove => GSClient.Default.GameSparksAuthenticated -= value;
        }
    }
}

public class GameSparksSettings
{
    public static string Credential { get; set; }
    public static string ApiSecret { get; set; }
}
