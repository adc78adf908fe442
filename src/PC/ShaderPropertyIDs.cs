/*
 * Caches the integer IDs that Shader.PropertyToID returns for the material properties the game
 * sets, so callers pass an int instead of a name on every material call.
 */
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The ids of the shader properties and the keywords that the game's materials are set through,
    /// looked up once.
    /// </summary>
    public static class ShaderPropertyIDs
    {
        /// <summary>
        /// The IDs are computed once, when the class is first used, and Unity keeps them the same
        /// for the whole run of the application.
        /// </summary>
        public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        public static readonly int UnlitColor = Shader.PropertyToID("_UnlitColor");
        public static readonly int EmissiveColor = Shader.PropertyToID("_EmissiveColor");
        public static readonly int EmissiveColorLDR = Shader.PropertyToID("_EmissiveColorLDR");
        public static readonly int EmissiveIntensity = Shader.PropertyToID("_EmissiveIntensity");
        public static readonly int UseEmissiveIntensity = Shader.PropertyToID("_UseEmissiveIntensity");
        public static readonly int AlbedoAffectEmissive = Shader.PropertyToID("_AlbedoAffectEmissive");
        public static readonly int Brightness = Shader.PropertyToID("_Brightness");
        /// <summary>
        /// MainTexture maps to the conventional _MainTex name, not _MainTexture.
        /// </summary>
        public static readonly int MainTexture = Shader.PropertyToID("_MainTex");
        public static readonly int SecondaryTexture = Shader.PropertyToID("_SecondaryTex");
        public static readonly int TransitionProgress = Shader.PropertyToID("_TransitionProgress");
        public static readonly int TimeValue = Shader.PropertyToID("_TimeValue");
        public static readonly int GridTexture = Shader.PropertyToID("_GridTexture");
        /// <summary>
        /// The fog of war controller looks up the same property name itself, so both IDs refer to
        /// one property.
        /// </summary>
        public static readonly int FogOfWarTexture = Shader.PropertyToID("_FogOfWarTexture");
        public static readonly int WorldArea = Shader.PropertyToID("_WorldArea");
        public static readonly int ClusterModeOn = Shader.PropertyToID("_ClusterModeOn");
        public static readonly int TerrainSize = Shader.PropertyToID("_TerrainSize");
        public static readonly int ShorelineMap = Shader.PropertyToID("_ShorelineMap");

        /// <summary>
        /// The keyword of materials that read the shoreline map.
        /// </summary>
        public const string HAS_SHORELINE_MAP_ON_KEYWORD = "_HAS_SHORELINE_MAP_ON";
    }
}
