/*
 * Listens for building mod data being loaded. For each loaded building it adds an ambient sound
 * component to that object and initializes it from the mod data.
 */
using ModsToolkit;
using PC.Mods;
using PC.UI.Audio;
using UnityEngine;

namespace PC.UI
{
	public class PCUIModHandler : MonoBehaviour
	{
		private void Awake()
		{
			// Removing the handler before adding it keeps it from being registered twice on the
			// shared manager.
			PCModsManager.Instance.BuildingModDataLoaded -= OnBuildingModDataLoaded;
			PCModsManager.Instance.BuildingModDataLoaded += OnBuildingModDataLoaded;
		}

		private void OnBuildingModDataLoaded(ModBuildingData modData)
		{
			PCBuildingAmbientSounds ambientSounds = modData.gameObject.AddComponent<PCBuildingAmbientSounds>();
			ambientSounds.InitializeFromModData(modData);
		}

		private void OnDestroy()
		{
			PCModsManager.Instance.BuildingModDataLoaded -= OnBuildingModDataLoaded;
		}
	}
}
