using System.Collections.Generic;
using PC.Audio;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the audio settings: one row per mixer group, and saving a group's volume to
    /// the user's settings.
    /// </summary>
    public class PCAudioSettingsViewModel : MVVMGenericDefaultViewModel<List<AudioSettingModel>>
    {
        public void SaveAudioVolumeToUserSettings(PCAudioMixerGroupData mixerGroupData)
        {
            mixerGroupData.SaveVolume();
        }
    }
}
