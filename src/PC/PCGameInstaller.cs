/*
 * Registers the game's bindings with the Zenject container in one InstallBindings pass. Data
 * assets go first, then components already in the scene, then single-instance plain managers and
 * factories, and last every view mode found in the scene, keyed by its type. Bindings marked
 * NonLazy are built when the container starts; the rest are built when first injected. Assets are
 * queued for injection, so their own dependencies come from this same container.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.ContentLock;
using PC.Hyperlinks;
using PC.Logistics;
using PC.Notifications;
using PC.PCInput;
using PC.SaveLoad;
using PC.TerrainGrid;
using PC.UI;
using PC.WorldView;
using UnityEngine;
using VM;
using Zenject;

namespace PC
{
    /// <summary>
    /// Binds the game: its data assets, the managers that live in the scene, the plain managers
    /// and factories, and the world's view modes.
    /// </summary>
    public class PCGameInstaller : MonoInstaller
    {
        /// <summary>
        /// The game's data assets. Each is bound under its name, and under its type when it is the
        /// only asset of that type.
        /// </summary>
        public List<ScriptableObject> Assets = new List<ScriptableObject>();

        public override void InstallBindings()
        {
            BindAssets();
            BindSceneManagers();

            // Resolvable through its class and through all its interfaces, sharing one instance,
            // so any Zenject lifecycle interfaces it implements are also run.
            Container.BindInterfacesAndSelfTo<PCGameManager>().AsSingle();
            Container.Bind<PCContentLockManager>().AsSingle();
            Container.Bind<PCHyperlinkManager>().AsSingle();
            Container.Bind<PCPriceCheckEvent>().AsSingle();
            // NonLazy creates this at container start, so it exists even when nothing requests it.
            Container.Bind<PCNotificationManager>().AsSingle().NonLazy();
            Container.Bind<PCTerrainGridSelectionManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<PCResourceRequestManager>().AsSingle();
            Container.Bind<PCConstructionsRequestsManager>().AsSingle();
            Container.Bind<PCExploreRequestsManager>().AsSingle();
            Container.Bind<PCScavengeRequestsManager>().AsSingle();
            Container.Bind<PCEventRequestsManager>().AsSingle();
            Container.Bind<PCExecutorsManager>().AsSingle().NonLazy();
            Container.Bind<GenericMonoFactory>().AsSingle();
            Container.Bind<VMSerializableScriptableObject.VMGenericFactory>().AsSingle();
            Container.Bind<VMScriptableObjectsPoolingManager>().AsSingle().NonLazy();

            // In BindFactory the leading type arguments are the parameters of the factory's
            // Create, followed by the product type and the factory type. For example,
            // PCWorldViewStructure is built from a single string.
            Container.BindFactory<PCResourceSet, PCResourceSet.Factory>();
            Container.BindFactory<string, PCWorldViewStructure, PCWorldViewStructure.Factory>();
            // This factory takes a PCBillboardLabel and a Transform and returns a new
            // PCBillboardLabel.
            Container.BindFactory<PCBillboardLabel, Transform, PCBillboardLabel, PCBillboardLabel.Factory>();
            Container.BindFactory<PCWorldViewRangesHighlightController, PCWorldViewRangesHighlightController.Factory>();

            // The true argument includes inactive objects, so view modes disabled at install time
            // are still bound.
            foreach (var viewMode in FindObjectsOfType<PCUIViewMode>(true))
            {
                // Each view mode is resolvable as IView using its Type as the ID.
                Container.Bind<IView>().WithId(viewMode.Type).FromInstance(viewMode);
            }
        }

        private void BindAssets()
        {
            // Groups are by run-time type, so each subclass forms its own group.
            foreach (var group in Assets.GroupBy(asset => asset.GetType()))
            {
                foreach (var asset in group)
                {
                    // Every asset is bound under its own type with its name as the ID. When
                    // several assets share a type, consumers must ask for one by that name.
                    Container.Bind(asset.GetType()).WithId(asset.name).FromInstance(asset);
                    // Queued rather than injected at once, so the asset's dependencies are filled
                    // only after all bindings exist.
                    Container.QueueForInject(asset);
                }
                // A plain type binding is added only when it is unambiguous; with two or more
                // assets of a type, only the named bindings exist.
                if (group.Count() == 1)
                {
                    Container.Bind(group.Key).FromInstance(group.First());
                }
            }
            // The grid manager's state is bound on its own, so consumers can inject it directly.
            // With no grid manager among the assets, PCTerrainGridManagerState stays unbound.
            var terrainGridManager = Assets.OfType<PCTerrainGridManager>().FirstOrDefault();
            if (terrainGridManager)
            {
                Container.Bind<PCTerrainGridManagerState>().FromInstance(terrainGridManager.GetState());
            }
        }

        private void BindSceneManagers()
        {
            // FromComponentInHierarchy looks up a component already in the scene instead of
            // creating one, so each of these must be present in the scene.
            Container.BindInterfacesAndSelfTo<PCTimeManager>().FromComponentInHierarchy().AsSingle();
            Container.BindInterfacesAndSelfTo<PCInputManager>().FromComponentInHierarchy().AsSingle();
            // Both this binding and the plain PCUIController binding below look up the scene's
            // PCUIController component.
            Container.Bind<IUIController>().To<PCUIController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCGameController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCCoroutineManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCSaveSlotsManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCTerrainGridController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCTerrainGridSelectionController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCDepositGroupSelectionController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCClusterDivideSelectionController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCClusterController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCWorldObjectController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCWorldViewController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCWorldViewConstructor>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCCitizensViewController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCPathLinesController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCHeatmapController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<VMFixedTooltipController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIBillboardsView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIBackgroundBlurController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIBlockingOverlay>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIBottomLeftToolbar>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIBottomToolbarController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIBuildingsToolbarView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUICitizenView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIClustersView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUICursorSimulator>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIGamepadCursor>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIHUDTribeButtonsView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUILawTreeManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUITechTreeManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUITextStylesController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUIRegionNavigationController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUITribesInfoAndRelationsView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCUITribesRelationsView>().FromComponentInHierarchy().AsSingle();
        }
    }
}
