/// <summary>
/// Enumerations for Photon networking settings: cloud regions, connection states, authentication
/// providers, join and matchmaking modes, how rigidbodies, transforms and views are synchronised,
/// log detail, server kinds and lobby types.
/// </summary>
public enum CloudRegionCode { eu, us, asia, jp, none }

public enum ConnectionState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3, InitializingApplication = 4 }

public enum CustomAuthenticationType : byte
{
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    /// <summary>
    /// None uses 255, the largest byte value, so it stays clear of the provider codes that count up
    /// from 0.
    /// </summary>
    None = byte.MaxValue,
}

internal enum JoinType
{
    CreateGame = 0,
    JoinGame = 1,
    JoinRandomGame = 2,
    JoinOrCreateOnDemand = 3,
}

public enum MatchmakingMode : byte
{
    FillRoom,
    SerialMatching,
    RandomMatching,
}

public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2,
}

public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4,
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full,
}

public enum ServerConnection { MasterServer, GameServer, NameServer}

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

public enum LobbyType : byte
{
    Default = 0,
    /// <summary>
    /// Value 1 is skipped; only 0 and 2 are defined.
    /// </summary>
    SqlLobby = 2
}
