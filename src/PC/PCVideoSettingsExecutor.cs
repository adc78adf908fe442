/*
 * Reads video options from user prefs and pushes them into the scene and engine. Each Apply method
 * first stores a default when its key is missing, then applies the stored value. VSync and texture
 * quality are static and also run before the first scene loads. The per-scene work waits until the
 * game manager reports ready: Initialize looks up terrains, the sun, rain, the reflection probe,
 * camera data and the "runtime" volume profile components, and only after that can ApplySettings
 * run. An end-of-frame coroutine can redraw the frame through a brightness material.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using PC.TerrainGrid;
using PC.WorldView;
using PC.WorldView.Birds;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
// ReSharper disable FieldCanBeMadeReadOnly.Local
// ReSharper disable once RedundantNameQualifier
using AntialiasingMode = UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData.AntialiasingMode;
using VM;

namespace PC
{
	public partial class PCVideoSettingsExecutor : MonoBehaviour
	{
		/// <summary>
		/// Overwritten in Start with index 1 of the defaults table. Because the field is static,
		/// the value is shared by all instances.
		/// </summary>
		private static int DefaultMediumFogOfWarSamples = 15;
	
		[Inject] private IGameManager GameManager = null;
		[Inject] private PCDefaults Defaults = null;
		
		[SerializeField] private PCTerrainGridFogOfWarController FogOfWarController = null;
		[SerializeField] private PCBirdSpawner BirdSpawner = null;
		[SerializeField] private PCCoreEventIntParameter CoreEventFXQualitySettingChanged = null;
		[SerializeField] private Material BrightnessMaterial = null;
		[SerializeField] private bool UseExperimentalBrightness = false;
	
		/// <summary>
		/// While true, ApplySettings returns at once, so several prefs can be changed without
		/// applying each one in turn.
		/// </summary>
		[System.NonSerialized] public bool DuringPresetSetup = false;
	
		private Texture2D ScreenshotTexture = null;
		private Rect ScreenshotRect;
		private PCTerrainGridSectionController[] AllTerrains = null;
		private PCSunLight SunLight = null;
		private HDAdditionalCameraData AdditionalCameraData = null;
		private PlanarReflectionProbe PlanarReflectionProbe = null;
		private PCRainController RainController = null;
		private List<VolumeComponent> AmbientOcclusions = new List<VolumeComponent>( );
		private List<VolumeComponent> ChromaticAberrations = new List<VolumeComponent>( );
		private List<VolumeComponent> Blooms = new List<VolumeComponent>( );
		private List<Exposure> Exposures = new List<Exposure>( );
		private bool DepthOfFieldEnabled = false;
	
		private bool ShouldEnableDepthOfFieldBecauseOfCameraPosition = true;
		private float HighestBuildingHeight = 110f;

	/// <summary>
	/// Runs before any scene loads, so vsync and texture quality take effect before any executor
	/// exists. With no stored key, texture quality defaults to 0 on this path.
	/// </summary>
	[RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad )]
	private static void ResetStaticFieldsOnGameStart ( )
	{
		ApplyGlobalSettings();
	}

	private void Start()
	{
		DefaultMediumFogOfWarSamples = Defaults.Data.FogOfWarSamplesSettingsValues[ 1 ];

		// If the game is already ready, initialization runs now. Otherwise it waits for the event,
		// and the handler removes itself.
		if ( GameManager.IsGameReadyToPlay() )
		{
			OnGameReadyToPlay();
		}
		else
		{
			GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
		}
	}

	private void OnDestroy()
	{
		// Removing a handler that was never added has no effect, so this is correct on both
		// branches of Start.
		GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
		// Unity's null check, so teardown does not touch a volume handler that is already gone.
		if ( PCRenderingVolumeHandler.Instance )
			PCRenderingVolumeHandler.Instance.EventBlurVisibilityChanged -= BlurVisibilityChanged;

		FogOfWarController = null;
		BirdSpawner = null;
		CoreEventFXQualitySettingChanged = null;
		BrightnessMaterial = null;
		ScreenshotTexture = null;
		AllTerrains = null;
		SunLight = null;
		AdditionalCameraData = null;

		AmbientOcclusions?.Clear( );
		ChromaticAberrations?.Clear( );
		Blooms?.Clear( );
		Exposures?.Clear( );

		PlanarReflectionProbe = null;
		RainController = null;
	}

		private void OnGameReadyToPlay ( )
		{
			GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked( OnGameReadyToPlay );

			Initialize();
		}

private void Initialize()
{
	// Scene lookups made once. The Apply methods use these references without checks, so
	// Initialize must run before ApplySettings.
	AllTerrains = FindObjectsOfType < PCTerrainGridSectionController > ();
	SunLight = FindObjectOfType < PCSunLight > ();
	RainController = FindObjectOfType < PCRainController > ();
	AdditionalCameraData = RTS_Camera.Instance.GetComponent < HDAdditionalCameraData > ();
	PlanarReflectionProbe = FindObjectOfType < PlanarReflectionProbe > ();

	AmbientOcclusions.Clear();
	ChromaticAberrations.Clear();
	Blooms.Clear();
	Exposures.Clear();

	// Only profiles whose names start with "runtime" are used. Each list gets exactly one entry
	// per profile, in profile order.
	VolumeProfile[] profiles = FindObjectsOfType < VolumeProfile > ().Where( p => p.name.StartsWith( "runtime" ) ).ToArray();
	for ( int i = 0; i < profiles.Length; ++i )
	{
		VolumeProfile profile = profiles[ i ];

		AmbientOcclusions.Add( profile.components.Find( component => component is AmbientOcclusion ) );
		ChromaticAberrations.Add( profile.components.Find( component => component is ChromaticAberration ) );
		Blooms.Add( profile.components.Find( component => component is Bloom ) );
		// Cast to Exposure because the brightness setting writes Exposure.compensation.
		Exposures.Add( ( Exposure )profile.components.Find( component => component is Exposure ) );
	}

	// A blur change re-evaluates depth of field, the same way camera movement does in LateUpdate.
	PCRenderingVolumeHandler.Instance.EventBlurVisibilityChanged += BlurVisibilityChanged;

	ApplySettings();

	// Sized to the screen at initialization. The brightness coroutine copies the whole screen into
	// this texture.
	ScreenshotTexture = new Texture2D( Screen.width, Screen.height, TextureFormat.ARGB32, false );
	ScreenshotRect = new Rect( 0, 0, Screen.width, Screen.height );
	StartCoroutine( ApplyBrightnessExperimentalCoroutine() );
}

private void LateUpdate()
{
	if ( RTS_Camera.Instance == null )
	{
		return;
	}

	// Depth of field is re-evaluated only on frames where the camera moved and the camera-position
	// flag is set.
	if ( RTS_Camera.Instance.WasSomeMovements )
	{
		if ( ShouldEnableDepthOfFieldBecauseOfCameraPosition )
		{
			UpdateDepthOfFieldActivation();
		}
	}
}


		private IEnumerator ApplyBrightnessExperimentalCoroutine( )
		{
			// Wait till the last possible moment before screen rendering to hook in.
			while ( true )
			{
				yield return new WaitForEndOfFrame();

				if ( UseExperimentalBrightness )
				{
					// ReadPixels copies the current render target into the texture and Apply
					// uploads it. Blit then draws it back through BrightnessMaterial. The loop
					// never exits, so it runs until the component is disabled or destroyed.
					ScreenshotTexture.ReadPixels( ScreenshotRect, 0, 0 );
					ScreenshotTexture.Apply( );

					Graphics.Blit( ScreenshotTexture, BrightnessMaterial );
				}
			}

			// ReSharper disable once IteratorNeverReturns
		}
	
		public static void ApplyGlobalSettings()
		{
			ApplyGlobalVSyncCount();
			ApplyGlobalTextureQuality();
		}
	
		/// <summary>
		/// Each call in this sequence writes its default if the key is missing, then applies the
		/// value.
		/// </summary>
		public void ApplySettings()
		{
			if ( DuringPresetSetup )
			{
				return;
			}
		
			ApplyTerrainPixelError();
			ApplyFogOfWarSamples();
			ApplyFogOfWarAnimation();
			ApplyMainLightShadowsResolution();
			ApplyShadowsEnabled();
			ApplyWaterReflectionsResolution();
			ApplyWaterReflectionsEnabled();
			ApplyFXQuality();
			ApplyWeatherQuality();
			ApplyTextureQuality();
			ApplyVSyncCount();
			ApplyAntiAliasing();
			ApplyAmbientOcclusion();
			ApplyChromaticAberration();
			ApplyBloom();
			ApplyStaticSettings();
			ApplyBrightness();
			ApplyObjectsDrawDistance();
			ApplyFoliageDrawDistance();
			ApplyBirds();
		}

		public static void ApplyStaticSettings ( )
		{
			ApplyLockCursor( );
		}
	
		private void ApplyTerrainPixelError()
		{
			// The default is entry 1 of the pixel error table. The stored int is cast to float and
			// given to every terrain.
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupTerrainPixelError ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupTerrainPixelError,
					( int )Defaults.Data.TerrainPixelErrorSettingsValues[ 1 ] );
			}
		
			for ( int i = 0; i < AllTerrains.Length; ++i )
			{
				AllTerrains[ i ].SetDefaultTerrainHeightmapPixelError( ( float )VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupTerrainPixelError ) );
			}
		}


		private void BlurVisibilityChanged ( bool active )
		{
			UpdateDepthOfFieldActivation();
		}
	
		private void ApplyFogOfWarAnimation()
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoFogOfWarAnimation ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoFogOfWarAnimation, 1 );
			}
		
			// The setting is stored as an int. Any value above 0 means enabled, and the default is
			// 1.
			FogOfWarController.SetAnimationEnabled ( VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoFogOfWarAnimation ) > 0 );
		}
	
		private void ApplyMainLightShadowsResolution()
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupMainLightShadowsResolution ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupMainLightShadowsResolution, Defaults.Data.MainLightShadowResolutionSettingsValues[ 1 ] );
			}

			// The override is switched on so that the resolution set below is used by the sun
			// light.
			SunLight.SetShadowsResolutionOverride ( true );
			SunLight.SetShadowsResolution ( VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupMainLightShadowsResolution ) );
		}
	
		private void ApplyShadowsEnabled()
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoGroupShadowsEnabled ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoGroupShadowsEnabled, true );
			}
		
			SunLight.EnableShadows( VMUserPrefsManager.GetValue( PCUserPrefsKeys.VideoGroupShadowsEnabled ) );
		}

		private void ApplyWaterReflectionsResolution()
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupWaterReflectionsResolution ) )
			{
				// The stored int is cast to PlanarReflectionAtlasResolution, so only values of
				// that enum are meaningful. The default is 1024.
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupWaterReflectionsResolution, 1024 );
			}
		
			PlanarReflectionProbe.settingsRaw.resolutionScalable.useOverride = true;
			PlanarReflectionProbe.settingsRaw.resolutionScalable.@override =
				( PlanarReflectionAtlasResolution )VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupWaterReflectionsResolution );
		}

		private void ApplyWaterReflectionsEnabled()
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled, true );
			}
		
			PlanarReflectionProbe.enabled = VMUserPrefsManager.GetValue( PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled );
		}

		private void ApplyTextureQuality()
		{
			// This path uses entry 2 of the texture table as the default, while the startup path
			// uses 0. A default is written only when the key is missing, so whichever path runs
			// first decides the stored value.
			ApplyGlobalTextureQuality( Defaults.Data.TextureQualitySettingsValues[ 2 ] );
		}
	
		public static void ApplyGlobalTextureQuality( int defaultValue = 0 )
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupTextureQuality ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupTextureQuality, defaultValue );
			}
		
			int textureQuality = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupTextureQuality );
			// masterTextureLimit is the number of top mip levels to skip: 0 is full resolution and
			// 1 is half.
			if ( QualitySettings.masterTextureLimit != textureQuality )
			{
				QualitySettings.masterTextureLimit = textureQuality;
			}
		}
	
		private void ApplyWeatherQuality()
		{
			if ( !VMUserPrefsManager.HasKey < float > ( PCUserPrefsKeys.VideoGroupWeatherQuality ) )
			{
				VMUserPrefsManager.SetValue < float > ( PCUserPrefsKeys.VideoGroupWeatherQuality, 1 );
			}
		
			RainController.SetRainQuality( VMUserPrefsManager.GetValue( PCUserPrefsKeys.VideoGroupWeatherQuality ) );
		}
	
		private void ApplyFXQuality ( )
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupFXQualityIndex ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupFXQualityIndex, 2 );
			}

			// The default index is 2. If the FX-enabled pref is false, 0 is sent instead; for
			// example, a stored 2 with FX disabled invokes the event with 0.
			int fxq = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupFXQualityIndex );
			if ( !VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupFXQualityEnabled ) )
			{
				fxq = 0;
			}

			CoreEventFXQualitySettingChanged.Invoke( fxq );
		}
		
		public void ApplyVSyncCount()
		{
			ApplyGlobalVSyncCount();
		}

		public static void ApplyGlobalVSyncCount()
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupVsyncCount ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupVsyncCount, 1 );
			}
		
			// 1 waits for every vertical blank and 0 turns vsync off.
			QualitySettings.vSyncCount = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupVsyncCount );
		}
	
		private void ApplyAntiAliasing()
		{
			if ( !VMUserPrefsManager.HasKey < int > ( PCUserPrefsKeys.VideoGroupAntiAliasing ) )
			{
				VMUserPrefsManager.SetValue < int > ( PCUserPrefsKeys.VideoGroupAntiAliasing, 3 );
			}
		
			// The stored int is cast directly to HDRP's AntialiasingMode.
			AdditionalCameraData.antialiasing = ( AntialiasingMode )VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupAntiAliasing );
		}

		private void ApplyAmbientOcclusion()
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoGroupAmbientOcclusion ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoGroupAmbientOcclusion, true );
			}
		
			foreach ( VolumeComponent ao in AmbientOcclusions )
			{
				// The same pref switches the component in every runtime profile.
				ao.active = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupAmbientOcclusion );
			}
		}

		private void ApplyChromaticAberration()
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoGroupChromaticAberration ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoGroupChromaticAberration, true );
			}
		
			foreach ( VolumeComponent chromatic in ChromaticAberrations )
			{
				chromatic.active = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupChromaticAberration );
			}
		}

		private void ApplyBloom()
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoGroupBloom ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoGroupBloom, true );
			}
		
			foreach ( VolumeComponent bloom in Blooms )
			{
				bloom.active = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupBloom );
			}
		}
	
		private static void ApplyLockCursor ( )
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoLockCursor ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoLockCursor, false );
			}
		
			// true keeps the cursor inside the window (Confined). false releases it (None).
			Cursor.lockState = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoLockCursor ) ? CursorLockMode.Confined : CursorLockMode.None;
		}

		private void ApplyBrightness ( )
		{
			if ( !VMUserPrefsManager.HasKey < float > ( PCUserPrefsKeys.VideoGroupBrightness ) )
			{
				VMUserPrefsManager.SetValue < float > ( PCUserPrefsKeys.VideoGroupBrightness, 1f );
			}

			foreach ( Exposure exposure in Exposures )
			{
				// Brightness is written as the exposure compensation of every runtime profile. The
				// default is 1.
				exposure.compensation.value = VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupBrightness );
			}
		}
	
		private void ApplyFoliageDrawDistance ( )
		{
			if ( !VMUserPrefsManager.HasKey < float > ( PCUserPrefsKeys.VideoGroupFoliageDrawDistance ) )
			{
				VMUserPrefsManager.SetValue < float > ( PCUserPrefsKeys.VideoGroupFoliageDrawDistance, 1f );
			}

			// The foliage LOD change gets both the objects and the foliage draw distance prefs.
			PCFoliageObject.OnFoliageLODBiasChanged ( VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupObjectsDrawDistance ), VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupFoliageDrawDistance ) );
		}
	
		private void ApplyBirds ( )
		{
			if ( !VMUserPrefsManager.HasKey < bool > ( PCUserPrefsKeys.VideoGroupBirds ) )
			{
				VMUserPrefsManager.SetValue < bool > ( PCUserPrefsKeys.VideoGroupBirds, true );
			}

			// Passes the stored bool to the bird spawner.
			BirdSpawner.VideoSettingBirdsChanged ( VMUserPrefsManager.GetValue ( PCUserPrefsKeys.VideoGroupBirds ) );
		}
	}
}
