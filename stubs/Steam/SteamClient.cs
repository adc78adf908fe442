// Stand-in for Facepunch.Steamworks' SteamClient (Steam), written for this project's stand-in engine.
namespace Steamworks
{
    /// <summary>
    /// The connection to a running Steam client. The stand-in plays an offline platform: no client
    /// is ever connected.
    /// </summary>
    public static class SteamClient
    {
        public static bool IsValid => false;
    }
}
