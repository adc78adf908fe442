using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using PC.WorldView;
using VM;

namespace PC
{
	public partial class PCVideoSettingsExecutor
	{
		private static readonly int FogOfWarSamplesID = Shader.PropertyToID( "_FogOfWarSamples" );

		/// <summary>
		/// The depth of field of the runtime volume profiles, collected on first use after
		/// Initialize.
		/// </summary>
		private List<DepthOfField> DepthOfFields = null;

		/// <summary>
		/// Depth of field is on while a window blurs the world, or while the camera is down among
		/// the buildings (below the highest of them) when the camera position counts.
		/// </summary>
		private void UpdateDepthOfFieldActivation ( )
		{
			// Before Initialize, and after OnDestroy, there are no volumes to switch.
			if ( AllTerrains == null )
			{
				return;
			}

			if ( DepthOfFields == null )
			{
				DepthOfFields = FindObjectsOfType < VolumeProfile > ().Where( p => p.name.StartsWith( "runtime" ) )
					.SelectMany( p => p.components.OfType < DepthOfField > () ).ToList();
			}

			bool blurVisible = PCRenderingVolumeHandler.Instance && PCRenderingVolumeHandler.Instance.IsBlurVisible;
			bool cameraAmongBuildings = ShouldEnableDepthOfFieldBecauseOfCameraPosition && RTS_Camera.Instance
				&& RTS_Camera.Instance.transform.position.y < HighestBuildingHeight;

			DepthOfFieldEnabled = blurVisible || cameraAmongBuildings;
			foreach ( DepthOfField depthOfField in DepthOfFields )
			{
				depthOfField.active = DepthOfFieldEnabled;
			}
		}

		/// <summary>
		/// How many samples the fog of war's shader takes of its map per pixel: more give softer
		/// edges.
		/// </summary>
		private void ApplyFogOfWarSamples ( )
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupFogOfWarSamples ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupFogOfWarSamples, DefaultMediumFogOfWarSamples );
			}

			Shader.SetGlobalInt( FogOfWarSamplesID, VMUserPrefsManager.GetValue( PCUserPrefsKeys.VideoGroupFogOfWarSamples ) );
		}

		/// <summary>
		/// The objects draw distance scales the distances at which every object changes its level
		/// of detail; foliage takes its own distance on top (see PCFoliageObject).
		/// </summary>
		private void ApplyObjectsDrawDistance ( )
		{
			if ( !VMUserPrefsManager.HasKey < float > ( PCUserPrefsKeys.VideoGroupObjectsDrawDistance ) )
			{
				VMUserPrefsManager.SetValue < float > ( PCUserPrefsKeys.VideoGroupObjectsDrawDistance, 1f );
			}

			QualitySettings.lodBias = VMUserPrefsManager.GetValue( PCUserPrefsKeys.VideoGroupObjectsDrawDistance );
		}
	}
}
