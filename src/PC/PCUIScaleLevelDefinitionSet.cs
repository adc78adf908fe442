/*
 * Asset that holds a list of UI scale choices. Each choice pairs a localization key with a scale
 * modifier, and its display name is translated from that key each time it is read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PC.Extensions;
using UnityEngine;
using VM;

namespace PC
{
	[CreateAssetMenu( fileName = "PCUIScaleLevelDefinitionSet", menuName = "PC/UI/Settings/ScaleLevelDefinitionSet" )]
	public class PCUIScaleLevelDefinitionSet : VMSerializableScriptableObject
	{
		[SerializeField] public List< UiScaleDefinition > CanvasScalerDefinitions = null;
	}
	
	[Serializable]
	public class UiScaleDefinition
	{
		// DO NOT RECREATE name for LocalizationKey or SettingName in order to avoid Unity's weirdness while serializing!!
		public string SettingNameKey;
		/// <summary>
		/// The inspector limits this value to 0 through 2.
		/// </summary>
		[Range( 0, 2 )] [SerializeField] public float ScaleModifier;
        
		public string SettingName => SettingNameKey.GetTranslationFromId( );
		/// <summary>
		/// Reads and writes the same serialized SettingNameKey field, so code and tools that use
		/// LocalizationKey change the stored key directly.
		/// </summary>
		public string LocalizationKey { get => SettingNameKey; set => SettingNameKey = value;	}
  
#region I2
		/// <summary>
		/// Returns every term from the I2 localization manager.
		/// </summary>
		private System.Collections.Generic.IList<string> Terms()
		{
			return I2.Loc.LocalizationManager.GetTermsList();
		}
#endregion
	}
}
