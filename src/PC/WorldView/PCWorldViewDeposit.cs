using System.Collections.Generic;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// The look of a deposit in the world: its colour and emission as it is highlighted, its
    /// layer, and the deposit it shows.
    /// </summary>
    public class PCWorldViewDeposit : MonoBehaviour
    {
        public ResourcesBlockComponent ParentResourcesBlockComponent;

        public PCDepositDefaultsAsset DepositDefaults { get; private set; }
        public PCBuildingManager BuildingManager { get; private set; }
        public PCResourceDepositInstance DepositInstance { get; private set; }
        public Color MeshColor { get; private set; } = Color.white;
        public bool EmissionEnabled { get; private set; }
        public Color EmissionColor { get; private set; }
        public Color EmissionSecondaryColor { get; private set; }
        public List<PCResource> EmissionResources { get; } = new List<PCResource>();

        public void SetInjects(PCDepositDefaultsAsset depositDefaults, PCBuildingManager buildingManager)
        {
            DepositDefaults = depositDefaults;
            BuildingManager = buildingManager;
        }

        /// <summary>
        /// Set up from the block the map placed it with, before its deposit exists.
        /// </summary>
        public void InGame_LazySetupPreview(PCDepositDefaultsAsset depositDefaults, PCBuildingManager buildingManager, ResourcesBlockComponent block)
        {
            SetInjects(depositDefaults, buildingManager);
            ParentResourcesBlockComponent = block;
            ResetMeshColor();
        }

        public void SetDepositInstance(PCResourceDepositInstance depositInstance)
        {
            DepositInstance = depositInstance;
            ResetMeshColor();
        }

        public void SetMeshColor(Color color) => MeshColor = color;

        /// <summary>
        /// Back to the colour of a full deposit, or of an empty one.
        /// </summary>
        public void ResetMeshColor()
        {
            if (DepositDefaults)
            {
                MeshColor = DepositInstance && DepositInstance.IsEmpty() ? DepositDefaults.EmptyColor : DepositDefaults.FullColor;
            }
        }

        public void ImmediateUpdateRenderersEmission(bool enabled, Color color, Color secondaryColor, List<PCResource> resources)
        {
            EmissionEnabled = enabled;
            EmissionColor = color;
            EmissionSecondaryColor = secondaryColor;
            EmissionResources.Clear();
            if (resources != null)
            {
                EmissionResources.AddRange(resources);
            }
        }

        public void SetLayer(int layer)
        {
            foreach (var child in GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = layer;
            }
        }
    }
}
