namespace PC.Audio
{
    /// <summary>
    /// One row of the audio settings: the volume it sets and the localization key of its name.
    /// </summary>
    public class AudioSettingModel
    {
        public PCAudioMixerGroupData AudioSettingGroupData;
        public string AudioSettingNameKey;
    }
}
