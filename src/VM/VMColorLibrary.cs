/*
 * Holds a list of colour assets and finds one by its asset name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VM
{
    /// <summary>
    /// The game's palette: colour assets found by name.
    /// </summary>
    [CreateAssetMenu(fileName = "VMColorLibrary", menuName = "VM/Colors/ColorLibrary")]
    public class VMColorLibrary : VMScriptableObject
    {
        public List<VMColorAsset> Colors = new List<VMColorAsset>();

        public bool TryGetColor(string colorName, out VMColorAsset color)
        {
            // Null or destroyed entries are skipped, the first match in list order wins on
            // duplicates, and no match gives null and false.
            color = Colors.FirstOrDefault(c => c && c.name == colorName);
            return color != null;
        }
    }
}
