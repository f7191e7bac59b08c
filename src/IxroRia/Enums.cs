using System.Net.Sockets;

namespace IxroRia
{
    /// <summary>
    /// This enum holds all valid devies identifiers.
    /// </summary>
    public enum DeviceTypes
    {
        CEP_DESKTOPPC = 1,
        CEP_POCKETPC = 2,
        CEP_SMARTPHONEV1 = 3,
        CEP_DESKTOPPC3D = 4,
        CEP_POCKETPC03 = 5,
        CEP_SMARTPHONEV2 = 6,
        CEP_POCKETPC05 = 7,
        CEP_POCKETPC053D = 8,
        MAX = 9
    };

    public enum TelegramTypes : byte
    {
        none = 0,       // invalid telegram
        Ping = 1,       // ping
        LevelLayout=2,  // the level layout (for each player)
        Move = 3,       // a move of a player
        Cheat = 4 ,     // cheating
        Stop = 5,       // stop playing/or close connection
        StartGame=6,    // send when player presses load level/start chat mode
        SessionDefinition=7, // The server sends to the clients the actual session objects
        Leave=8,        // A player leaves the session (but does not close the connection)
        Join=9,         // A player joins this session
        PlayerInfo=10,  // Player/IP/ etc.
        ScoreUpdate=11, // player received a new score (to all)
        Pong=12,        // pong (to answer a ping)
        Waiting=13,     // send when player presses chat mode/or restarts game!       
        SyncMe=14,
        Sync=15
    };

    public enum ListCommands : byte
    {
        Add=1,
        Delete=2,
        StartGame=3,
    }

    public delegate void delegateOnMPChange();
    public delegate void delegateOnPlaSesAdd(ListCommands Command, MPSession Session);
}
