/*
 * Asset that describes one settings entry: a localization key for its name, a linked settings
 * object, an icon and an ESettingType. The display name is translated from the key on every read.
 */
using Newtonsoft.Json.Linq;
using PC.Extensions;
using UnityEngine;
using VM;

namespace PC
{
	[CreateAssetMenu( fileName = "PCUISettingElement", menuName = "PC/UI/Settings/SettingElement" )]
	public class PCUISettingElement : VMSerializableScriptableObject
	{
		// DO NOT RECREATE name for LocalizationKey or SettingName in order to avoid Unity's weirdness while serializing!!
		public string SettingNameKey;
		
		[SerializeField] public VMSerializableScriptableObject SettingObject;
		[SerializeField] public Sprite SettingIcon;
		[SerializeField] public ESettingType SettingType;

		public string SettingName => SettingNameKey.GetTranslationFromId();
		/// <summary>
		/// Alias of the serialized SettingNameKey field. It adds no storage of its own.
		/// </summary>
		public string LocalizationKey { get => SettingNameKey; set => SettingNameKey = value;	}
  
#region I2
		private System.Collections.Generic.IList<string> Terms()
		{
			return I2.Loc.LocalizationManager.GetTermsList();
		}
#endregion
	}
}
