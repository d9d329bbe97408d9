/*
 * Value holding two lobby flags; a default instance has both false.
 */
namespace Battleship.GameSparks
{
    public struct LobbyConfig
    {
        public bool LMLobby;
        public bool ClaimHostOwnership;
    }
}
