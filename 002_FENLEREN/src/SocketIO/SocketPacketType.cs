/*
 * Socket packet types by numeric code from 0 to 7, with -1 meaning unknown.
 */
namespace SocketIO
{
    public enum SocketPacketType
    {
        UNKNOWN = -1,
        CONNECT = 0,
        DISCONNECT = 1,
        EVENT = 2,
        ACK = 3,
        ERROR = 4,
        BINARY_EVENT = 5,
        BINARY_ACK = 6,
        CONTROL = 7
    }

}
