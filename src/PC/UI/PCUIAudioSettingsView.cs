using System.Collections.Generic;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    /// <summary>
    /// The rows of the audio settings: one volume slider for each row of the view model on the same
    /// object, named after its mixer group; moving a slider sets that group's volume.
    /// </summary>
    [RequireComponent(typeof(PCAudioSettingsViewModel))]
    public class PCUIAudioSettingsView : MonoBehaviour
    {
        [SerializeField] private Slider VolumeSliderPrefab;
        [SerializeField] private RectTransform RowsContainer;

        private readonly List<Slider> Sliders = new List<Slider>();
        private PCAudioSettingsViewModel ViewModel;

        private void Awake()
        {
            ViewModel = GetComponent<PCAudioSettingsViewModel>();
            ViewModel.EventViewModelChanged += ShowRows;
            if (ViewModel.IsSet)
            {
                ShowRows();
            }
        }

        private void OnDestroy()
        {
            ViewModel.EventViewModelChanged -= ShowRows;
        }

        private void ShowRows()
        {
            var rows = ViewModel.Model;
            while (Sliders.Count < rows.Count)
            {
                Sliders.Add(Instantiate(VolumeSliderPrefab, RowsContainer));
            }
            for (int i = 0; i < Sliders.Count; i++)
            {
                Sliders[i].gameObject.SetActive(i < rows.Count);
                Sliders[i].onValueChanged.RemoveAllListeners();
                if (i < rows.Count)
                {
                    var mixerGroup = rows[i].AudioSettingGroupData;
                    Sliders[i].name = mixerGroup.name;
                    Sliders[i].SetValueWithoutNotify(mixerGroup.Volume);
                    Sliders[i].onValueChanged.AddListener(mixerGroup.SetVolume);
                }
            }
        }
    }
}
