/*
 * Shows one visual per derelict module, in step with a modules controller. ShowModules unbinds the
 * previous controller, subscribes Refresh to the new one's scavenge-completed event and refreshes
 * at once. Refresh switches visual i on while module i exists and is not yet scavenged.
 */
using PC.Buildings;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// The look of a derelict's modules: each shown until it is scavenged.
    /// </summary>
    public class PCWorldViewDerelictVisualController : MonoBehaviour
    {
        public GameObject[] ModuleVisuals = new GameObject[0];

        public PCBuildingDerelictModulesController RelatedController { get; private set; }

        public void ShowModules(PCBuildingDerelictModulesController controller)
        {
            UnbindRelatedDerelictController();
            RelatedController = controller;
            if (controller)
            {
                controller.EventNonSerializedScavengeCompleted += Refresh;
            }
            Refresh();
        }

        public void UnbindRelatedDerelictController()
        {
            if (RelatedController)
            {
                RelatedController.EventNonSerializedScavengeCompleted -= Refresh;
            }
            RelatedController = null;
        }

        private void Refresh()
        {
            for (int i = 0; i < ModuleVisuals.Length; i++)
            {
                // Visuals past the module count, or all of them when there is no controller, are
                // hidden: with 3 visuals and 2 modules, the third is always off.
                bool shown = RelatedController && i < RelatedController.DerelictModules.Count &&
                             !RelatedController.DerelictModules[i].IsStateReached(PCBuildingDerelictModule.State.Scavenged);
                // Empty slots in the array are skipped.
                if (ModuleVisuals[i])
                {
                    ModuleVisuals[i].SetActive(shown);
                }
            }
        }
    }
}
