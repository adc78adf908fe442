/*
 * Formats integers with an explicit plus sign for positive values, and also as a signed
 * percentage.
 */
using Sirenix.OdinInspector;
using PC;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public static class PCUICitizenUtils
    {
        public static string ToStringWithModifier(this int value)
        {
            // Zero gets no sign, and negatives already carry "-" from ToString. For example, 5
            // gives "+5", 0 gives "0" and -3 gives "-3".
            var modifier = "";
            if (value > 0)
            {
                modifier = "+";
            }

            return modifier + value.ToString();
        }
    
        public static string ToModificatorString(this int value)
        {
            // For example, 5 gives "+5%".
            return value.ToStringWithModifier() + "%";
        }
    }
}
