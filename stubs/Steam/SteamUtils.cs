// Stand-in for Facepunch.Steamworks' SteamUtils (Steam), written for this project's stand-in engine.
namespace Steamworks
{
    public static class SteamUtils
    {
        /// <summary>
        /// Whether the Steam overlay can be shown; it needs a running client.
        /// </summary>
        public static bool IsOverlayEnabled => SteamClient.IsValid;
    }
}
