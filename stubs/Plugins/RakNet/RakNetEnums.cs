// Stand-in for RakNet's C# enums (namespace RakNet) that the project's RakNet peer and connectors name.
// Values are this project's own: they only travel between the project's peer and its IRakNetWrapper.
namespace RakNet
{
    public enum PacketPriority
    {
        IMMEDIATE_PRIORITY = 0,
        LOW_PRIORITY = 3,
    }

    public enum PacketReliability
    {
        UNRELIABLE = 0,
        RELIABLE_ORDERED = 3,
    }

    public enum StartupResult
    {
        RAKNET_STARTED = 0,
        RAKNET_ALREADY_STARTED = 1,
        STARTUP_OTHER_FAILURE = 2,
    }

    public enum ConnectionAttemptResult
    {
        CONNECTION_ATTEMPT_STARTED = 0,
        INVALID_PARAMETER = 1,
    }

    public enum ConnectionState
    {
        IS_CONNECTING = 1,
        IS_CONNECTED = 2,
        IS_NOT_CONNECTED = 6,
    }
}
