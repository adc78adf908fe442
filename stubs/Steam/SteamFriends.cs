// Stand-in for Facepunch.Steamworks' SteamFriends (Steam), written for this project's stand-in engine.
namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>
        /// Opens a page in the Steam overlay. Offline there is no overlay
        /// (<see cref="SteamUtils.IsOverlayEnabled"/> is false), so no page opens.
        /// </summary>
        public static void OpenWebOverlay(string url)
        {
        }
    }
}
