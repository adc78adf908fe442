/*
 * A building function info panel whose Refresh deactivates its own GameObject for any building
 * passed in.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PC.UI
{
    public class PCUIFunctionInfoView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Header;
        [SerializeField] private PCUIBasicLabel FunctionLabel;

        private List<TextMeshProUGUI> FunctionHeaders = new List<TextMeshProUGUI>();

        public void Refresh(PCBuilding building)
        {
            gameObject.SetActive(false);
        }
    }
}
