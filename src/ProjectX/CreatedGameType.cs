/*
 * The kind of game session this instance runs; several host kinds pair with a client kind, and
 * None is zero.
 */
namespace ProjectX
{
    public enum CreatedGameType
    {
        None,
        DedicatedServer,
        DedicatedClient,
        ListenHost,
        ListenClient,
        RelayHost,
        RelayClient,
        LanHost,
        LanClient,
        Arcade,
        DedicatedServerLAN,
    }
}
