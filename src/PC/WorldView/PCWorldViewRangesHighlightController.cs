/*
 * Drives range-based highlighting of world structures, deposits and terrain around whatever the
 * player is placing or has selected. Update pulses an outline strength into every created
 * structure view each frame during play. RequestRefresh only sets dirty flags; RefreshHighlights
 * first clears the flagged kinds of highlight and then rebuilds them from the current selection
 * state. PerformSetHighlights resolves the selected archetype, its grid coordinates and its placed
 * instance, if any. It then picks one of three paths: resource gathering, scavenging, or
 * warehouse, influence and service ranges, using nested local functions that share its locals.
 * Deposit billboards and deposit value-change subscriptions feed back into later cleanups and
 * refresh requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using PC.TerrainGrid;
using UnityEngine;
using VM;
using Zenject;
using static PCDataBuildingsModesTuple;

namespace PC.WorldView
{
  public partial class PCWorldViewRangesHighlightController
  {
    /// <summary>
    /// Zenject factory for this controller; the injected fields below are filled on creation, and
    /// Initialize must run before Update or RefreshHighlights because both read the references it
    /// stores.
    /// </summary>
    public class Factory : PlaceholderFactory<PCWorldViewRangesHighlightController> { }

    /// <summary>
    /// Resolved lazily; only its IsActiveView check is used here, so range and service highlights
    /// are drawn only while this view is active.
    /// </summary>
    [Inject(Id = UI.EViewType.Default)] private LazyInject<UI.IView> DefaultView;
    [Inject] private PCDefaults Defaults;
    [Inject] private PCBuildingManager BuildingManager;
    [Inject] private PCTerrainGridManager TerrainGridManager;
    [Inject] private PCResourceDepositManager DepositManager;
    [Inject] private VMSerializableScriptableObject.VMGenericFactory GenericFactory;
    [Inject] private PCTerrainGridSelectionManager GridSelectionManager;

    /// <summary>
    /// Set by RequestRefresh and cleared in PerformSetHighlights; while set, CleanHighlights wipes
    /// the range pixels of every terrain section.
    /// </summary>
    private bool NeedRangeAreaHighlightRefresh;
    /// <summary>
    /// Same lifecycle as the flag above but for structure outlines; it also decides whether deposit
    /// billboards get removed during cleanup.
    /// </summary>
    private bool NeedStructureHighlightRefresh;
    /// <summary>
    /// Set by ShowDepositBillboards whenever it adds an information billboard, so the next
    /// structure cleanup removes deposit billboards; reset only at the end of that structure
    /// cleanup.
    /// </summary>
    private bool NeedClearDepositBillboards;

    private PCWorldViewController WorldViewController;
    private PCTerrainGridController TerrainGridController;
    private PCTerrainGridSelectionController TerrainGridSelectionController;
    private PCWorldViewConstructor WorldViewConstructor;
    /// <summary>
    /// Building whose ranges were last shown, compared by reference with the new selection so the
    /// previous building's service billboards are removed only when the selection changes.
    /// </summary>
    private PCBuilding ArchetypeUsedInRangeDisplay;
    /// <summary>
    /// Reusable coordinates object for the placement preview, created in Initialize and destroyed
    /// in Dispose; PerformSetHighlights rewrites it in place instead of allocating one per refresh.
    /// </summary>
    private PCWorldObjectGridCoords SelectedObjectCoords_Temp;

    /// <summary>
    /// Invoked once per structure refresh before new highlights are applied; handlers added during
    /// highlighting remove themselves when they run.
    /// </summary>
    private event Action OnStructuresRefreshRangesEvent;

    public void Initialize
    (
      PCWorldViewController worldViewController, PCTerrainGridController terrainGridController, 
      PCWorldViewConstructor worldViewConstructor
    )
    {
      WorldViewController = worldViewController;
      TerrainGridController = terrainGridController;
      // Read from the world view controller, so that controller must already own its selection
      // controller when Initialize is called.
      TerrainGridSelectionController = WorldViewController.TerrainGridSelectionController;
      WorldViewConstructor = worldViewConstructor;

      // Pool-created from the terrain grid manager's state; it must be released through Dispose.
      SelectedObjectCoords_Temp = VMScriptableObjectsPoolingManager.Instance.Create<PCWorldObjectGridCoords>(TerrainGridManager.GetState());
      SelectedObjectCoords_Temp.name = "SelectedObjectCoords_Temp";
    }

    public void Update()
    {
      // Pulsing only happens while the game flag reports active play that is not reloading or
      // quitting.
      if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
        return;

      UpdateHighlightsOnStructures();
    }

    public void Dispose()
    {
      // Destroys the pooled coordinates object from Initialize; the controller must not refresh
      // highlights after this.
      UnityEngine.Object.DestroyImmediate(SelectedObjectCoords_Temp);
    }

    private void UpdateHighlightsOnStructures()
    {
      // The pulse runs from minOutlineValue upward by the ping-pong span of 0.8, so the value
      // stays within 0.2 to 1.2.
      float minOutlineValue = 0.2f;
      float maxOutlineValue = 1f - minOutlineValue;

      // PingPong over unscaled time keeps the pulse moving even at zero time scale. Example at
      // unscaledTime 0.4: 0.4*1.5 = 0.6, divided by 0.8 gives 0.75, SmoothStep gives 0.84375, plus
      // 0.2 gives about 1.044. One full cycle takes 1.6/1.5 ≈ 1.07 seconds.
      float outlineValue = minOutlineValue + Mathf.SmoothStep(0, 1, Mathf.PingPong(Time.unscaledTime * 1.5f, maxOutlineValue) / maxOutlineValue);

      var createdWorldViews = WorldViewConstructor.CreatedWorldViews;
      for (int i = createdWorldViews.Count - 1; i >= 0; i--)
      {
        createdWorldViews[i].OnUpdateHighlightByRange(outlineValue);
      }
    }

    /// <summary>
    /// Only marks work to do; nothing is cleared or drawn until the next RefreshHighlights call.
    /// Both kinds default to true.
    /// </summary>
    public void RequestRefresh(bool refreshStructuresHighlight = true, bool refreshRangeAreaHighlight = true)
    {
      if (refreshStructuresHighlight)
        NeedStructureHighlightRefresh = true;

      if (refreshRangeAreaHighlight)
        NeedRangeAreaHighlightRefresh = true;
    }

    /// <summary>
    /// Cleaning first means stale highlights from a previous selection disappear even when nothing
    /// is selected now.
    /// </summary>
    public void RefreshHighlights()
    {
      CleanHighlights();

      TrySetHighlights();
    }

    private void CleanHighlights()
    {     
      if (NeedStructureHighlightRefresh)
      {
        var createdWorldViews = WorldViewConstructor.CreatedWorldViews;
        for (int i = createdWorldViews.Count - 1; i >= 0; i--)
        {
          var structure = createdWorldViews[i];

          // Read before clearing, so deposit billboards are removed only from structures that
          // actually had a range highlight.
          bool hadHighlight = structure.HighlightedByRange.HasValue;
          // Passing null removes the range highlight from this view.
          structure.SetHighlightByRange(null, interactionState: PCWorldViewController.EInteractionState.Selected);

          // Removes the information billboard for every resource listed in the deposit's
          // collection, matching the billboards ShowDepositBillboards adds by resource icon.
          if (hadHighlight && NeedClearDepositBillboards)
          {
            var resourceDepositInstance = structure.Structure.GetResourceDepositInstance();
            if (resourceDepositInstance)
            {
              foreach (var resource in resourceDepositInstance.ResourceDepositsCollection.ValueByResource.Keys)
              {
                resourceDepositInstance.GetResourceAmount(resource);
                structure.Billboards.RemoveBillboard(EBillboardType.Information, resource.Icon);
              }
            }
          }
        }

        // Reset only inside the structure branch; a tiles-only refresh leaves the flag set for a
        // later structure cleanup.
        NeedClearDepositBillboards = false;
      }

      if (NeedRangeAreaHighlightRefresh)
      {
        foreach (var section in TerrainGridController.TerrainSections)
        {
          // Auto refresh of ranges is switched off and the range pixels are cleared, so only the
          // pixels written by this pass remain.
          section.DoRefreshRangesOnInteractionTexture = false;

          section.ClearInteractionPixelsForRanges();
        }
      }
    }

    private void TrySetHighlights()
    {
      // These global highlights are reapplied on every call, before the dirty-flag check below.
      if (WorldViewController.AllResourcesShouldBeHighlighted)
      {
        WorldViewController.HighlightAllResources();
      }

      if (WorldViewController.AllDerelictsShouldBeHighlighted)
      {
        WorldViewController.HighlightAllDerelicts();
      }

      // Nothing is dirty, so range highlights stay as they are.
      if (!NeedRangeAreaHighlightRefresh && !NeedStructureHighlightRefresh)
      {
        return;
      }

      // Returning here keeps both dirty flags set, so the same refresh is attempted again on a
      // later call once the placement state allows highlighting.
      if (TerrainGridSelectionController.IsDuringBuilding() && !TerrainGridSelectionController.CanHighlightOrSelectSomething())
        return;

      PerformSetHighlights(NeedRangeAreaHighlightRefresh, NeedStructureHighlightRefresh);
    }

    /// <summary>
    /// Only the flags being refreshed are cleared. A placement preview takes priority over a map
    /// selection when resolving what is selected, and the nested local functions below capture the
    /// locals declared here.
    /// </summary>
    private void PerformSetHighlights(bool refreshTiles, bool refreshStructures)
    {
      if (refreshTiles)
      {
        NeedRangeAreaHighlightRefresh = false;
      }

      if (refreshStructures)
      {
        NeedStructureHighlightRefresh = false;
      }

      PCBuilding selectedBuilding = null;

      IVisibleArchetype selectedArchetype = null;
      PCTerrainGridTile selectedCenterTile = null;
      EStructureType structureType = EStructureType.NotAStructure;
      EVisibleObjectType visibilityType = EVisibleObjectType.NotVisible;

      // Defaults to the preview coordinates object; a map selection replaces it with the selected
      // content's own coordinates.
      var selectedObjectCoords = SelectedObjectCoords_Temp;

      PCTerrainGridSelectionController.ObjectToBuildData objToBuild = null;

      // The preview path needs both a chosen archetype and an existing preview transform.
      if (TerrainGridSelectionController.IsSomethingChosenToBuild() && TerrainGridSelectionController.GetObjectToBuildTransform())
      {
        objToBuild = TerrainGridSelectionController.GetObjectToBuild();
        structureType = TerrainGridSelectionController.GetChosenArchetypeToBuild().GetStructureType();
        visibilityType = EVisibleObjectType.Structure;
        selectedArchetype = TerrainGridSelectionController.GetChosenArchetypeToBuild();

        Vector3 posToBuild = TerrainGridSelectionController.GetObjectToBuildTransform().position;
        Vector3 half = Vector3.zero;

        int preferredRotationIndex = TerrainGridSelectionController.GetPreferredRotationIndexForObjectToBuild();

        // Rotation can swap the footprint's width and depth, so the size below is measured after
        // the swap and with the preview's scale bonus.
        bool shouldSwapSlotSizeBecauseOfRotationIndex = PCTerrainGridController.ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(preferredRotationIndex);

        Vector2Int size = TerrainGridController.GetSlotsSizeForObject(selectedArchetype, shouldSwapSlotSizeBecauseOfRotationIndex, TerrainGridSelectionController.ObjectToBuildScaleBonus);
        // An even footprint has its center between tiles, so half a tile is added before the
        // lookup. Example: size 2x3 sets half.x to 0.5 and leaves half.z at 0, since size.y maps
        // to the z axis.
        if (size.x % 2 == 0) { half.x = 0.5f; }
        if (size.y % 2 == 0) { half.z = 0.5f; }

        // If no tile is found at that position, the coordinates object is not rewritten and no
        // selection is reported.
        var centerTempBuildingTile = TerrainGridController.GetSafeTileAtPos(posToBuild + half);
        if (centerTempBuildingTile != null)
        {
          var tilesForNewObject = TerrainGridController.GetTileListForNewObject(selectedArchetype, posToBuild, shouldSwapSlotSizeBecauseOfRotationIndex, TerrainGridSelectionController.ObjectToBuildScaleBonus, preferredRotationIndex);
          // The first and last footprint tiles give the bounds; with no tile list, only the center
          // is stored.
          if (!tilesForNewObject.IsNullOrEmpty())
          {
            PCTerrainGridTile firstTile = tilesForNewObject.First();
            PCTerrainGridTile lastTile = tilesForNewObject.Last();

            SelectedObjectCoords_Temp.Setup
            (
              centerTempBuildingTile.GetVectorPosition(), 
              firstTile.GetVectorPosition(), 
              lastTile.GetVectorPosition()
            );
          }
          else
          {
            SelectedObjectCoords_Temp.Setup(centerTempBuildingTile.GetVectorPosition());
          }

          // Reports the preview's coordinates to the grid selection manager after every rewrite.
          GridSelectionManager.NotifyCoordinatesSelected(SelectedObjectCoords_Temp);
        }
      }
      else if(TerrainGridSelectionController.GetCurrentSelection(true))
      {
        // Map-selection path: the archetype, coordinates and center tile all come from the
        // selected tile's content.
        var tileContent = TerrainGridSelectionController.GetCurrentSelectedTile().Content;
        selectedArchetype = tileContent.GetContentVisibleArchetype();

        if (selectedArchetype != null)
        {
          visibilityType = selectedArchetype.GetVisibleObjectType();
          if (visibilityType == EVisibleObjectType.Structure)
          {
            // Structure types are read through IBuildableArchetype; other visible objects keep
            // NotAStructure, which blocks range highlighting below.
            structureType = (selectedArchetype as IBuildableArchetype).GetStructureType();

            tileContent.GetStructure().IsConstructingCommand();
          }
          // Coordinates and center tile are taken only when the content has a visible archetype;
          // otherwise the preview coordinates object stays in use.
          selectedObjectCoords = tileContent.GetContentGridCoords();
          selectedCenterTile = tileContent.GetContentCenterTile();
        }
      }

      // Non-building archetypes become null here, which skips every range highlight below but
      // still triggers billboard cleanup of the previous building.
      selectedBuilding = selectedArchetype as PCBuilding;

      List<PCStructureInstance> existingStructureInstances = null;
      // On a change of building, including a change to null, service billboards from the previous
      // building are removed. The fetched structure list is kept for reuse below so it is not
      // queried twice.
      if (ArchetypeUsedInRangeDisplay != selectedBuilding)
      {
        if (ArchetypeUsedInRangeDisplay != null)
        {
          existingStructureInstances = BuildingManager.GetBuiltOrUnderConstructionStructureInstances();
          RefreshServiceBillboards(existingStructureInstances);
        }

        ArchetypeUsedInRangeDisplay = selectedBuilding;
      }

      // Runs before new highlights are applied, so one-shot handlers from the previous pass
      // restore their billboards first.
      if (refreshStructures)
        OnStructuresRefreshRangesEvent?.Invoke();

      PCStructureInstance selectedStructureOnMap = null;
      bool isSelectedStructureOnMap = false;
      PCBuildingInstance buildingInstance = null;

      // Requires a selected building and at least one dirty flag, and only buildings or deposits
      // that are visible qualify.
      if ((refreshTiles || refreshStructures) && selectedBuilding != null)
      {
        if (visibilityType != EVisibleObjectType.NotVisible && (structureType == EStructureType.Building || structureType == EStructureType.Deposit))
        {
          if (existingStructureInstances == null)
          {
            existingStructureInstances = BuildingManager.GetBuiltOrUnderConstructionStructureInstances();
          }

          // Re-reads the map selection even in preview mode; a placed structure counts only when
          // the tile holds a structure.
          if (TerrainGridSelectionController.GetCurrentSelection(true))
          {
            var tileContent = TerrainGridSelectionController.GetCurrentSelectedTile().Content;
            if (tileContent.IsSomeStructure())
            {
              selectedStructureOnMap = tileContent.GetStructure();
              isSelectedStructureOnMap = selectedStructureOnMap;
            }
          }

          // Null for previews and for structures whose content is not a building instance, so the
          // checks below fall back to the archetype's first function.
          buildingInstance = isSelectedStructureOnMap ? selectedStructureOnMap.GetStructureContent() as PCBuildingInstance : null;

          if (DefaultView.Value.IsActiveView())
          {
            // Path choice: an extractor or water pump function goes to resource gathering; a
            // scavenge-table function with a positive default range goes to scavenging; anything
            // else gets warehouse, influence and service highlights. Placed buildings use their
            // active function, and previews use the archetype's first function.
            if (
              (
              (!buildingInstance && selectedBuilding.Functions.Count > 0 && (selectedBuilding.Functions.First().Type == EFunctionType.Extractor || selectedBuilding.Functions.First().Type == EFunctionType.WaterPump))
              || (buildingInstance && buildingInstance.ActiveFunction && (buildingInstance.ActiveFunction.Function.Type == EFunctionType.Extractor || buildingInstance.ActiveFunction.Function.Type == EFunctionType.WaterPump))
              )
            )
            {
              HighlightInteractionArea_ResourceGathering();
            }

            else if (
              (!buildingInstance && selectedBuilding.Functions.Count > 0 && (selectedBuilding.Functions.First().Type == EFunctionType.ScavengeResourceTable && selectedBuilding.Functions.First().DefaultRange > 0))
               ||
              (buildingInstance && buildingInstance.ActiveFunction && buildingInstance.ActiveFunction.Function.DefaultRange > 0 && (buildingInstance.ActiveFunction.Function.Type == EFunctionType.ScavengeResourceTable))
              )
            {
              HighlightInteractionArea_ResourceScavenging();
            }

            else
            {
              HighlightInteractionArea_WarehouseRange();
              HighlightInteractionArea_BuildingRangeAndInfluence();
              HighlightInteractionArea_Services();
            }
          }
        }
      }


      // >>>> TILES

      void HighlightInteractionArea_ResourceGathering()
      {
        // Filled by GetDepositsInRange through ref only on the fallback branch; the other branches
        // never read it.
        PCBuildingRange.RangeData rangeData = default;
        List<PCStructureInstance> depositsInRange = null;

        // Deposit sources in order: a placed range-production building's tracked deposits, a
        // placed gatherer's deposit group, or deposits computed from the archetype and coordinates
        // for previews and unassigned buildings.
        if (buildingInstance && buildingInstance.ActiveFunction is PCBuildingFunctionRangeResourceProduction rangeProduction && rangeProduction.GetResourceProductionModule().DepositsInRange != null)
        {
          var productionModule = rangeProduction.GetResourceProductionModule();
          depositsInRange = productionModule.DepositsInRange.Keys.ToList();
          foreach (var deposit in depositsInRange)
          {
            HighlightDeposit(deposit, productionModule.GetPotentialProducts, PCWorldViewController.EInteractionState.Selected, PCBuildingRange.RangeType.ActiveRange);
          }
        }
        else if (buildingInstance && buildingInstance.ActiveFunction is PCBuildingFunctionResourceGathering gathering && gathering.GatheringGroupHandler.DepositGroup != null)
        {
          depositsInRange = gathering.GatheringGroupHandler.DepositGroup.DepositInstances.Select(d => d.GetStructureInstance()).ToList();
          // Hidden deposits are skipped on the gatherer branch only.
          foreach (var deposit in depositsInRange.Where(d => d.Visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden))
          {
            HighlightDeposit(deposit, gathering.Function.Resources, PCWorldViewController.EInteractionState.Selected, PCBuildingRange.RangeType.ActiveRange);
          }
        }
        else
        {
          // Computes deposits around selectedObjectCoords and fills rangeData with the range used
          // for the in-range test below.
          depositsInRange = PCResourceDepositInstance.GetDepositsInRange(selectedBuilding, BuildingManager, DepositManager, TerrainGridSelectionController.GetSpecialSelectedCluster(), selectedObjectCoords, ref rangeData, true).ToList();
          foreach (var deposit in depositsInRange)
          {
            // Each unlocked function repeats the range test. A deposit found within range gets
            // highlighted billboards through the callback, and for previews one out of that range
            // is still marked as active range in the default state.
            foreach (var function in selectedBuilding.GetUnlockedFunctions)
            {
              bool isInRange = TryHighlightStructureInRange(deposit, rangeData, selectedObjectCoords, deposit.GridCoords, (type, instance) =>
              {
                instance.LazyInitialization();
                var viewStructure = WorldViewConstructor.GetViewForStructure(instance);
                ShowDepositBillboards(viewStructure, function.Resources, true, false);
              });

              if (!isSelectedStructureOnMap && !isInRange)
              {
                deposit.LazyInitialization();
                HighlightDeposit(deposit, function.Resources, PCWorldViewController.EInteractionState.Default, PCBuildingRange.RangeType.ActiveRange);
              }
            }
          }
        }

        // Every other deposit in the world that matches the building is marked as full range for
        // each function that is not perk-locked, so deposits beyond reach stay visible while
        // planning. depositsInRange is set on every branch above.
        foreach (var deposit in PCResourceDepositInstance.GetDepositsInWorld(selectedBuilding, BuildingManager, DepositManager, TerrainGridSelectionController.GetSpecialSelectedCluster(), false))
        {
          if (!depositsInRange.Contains(deposit))
          {
            foreach (var function in selectedBuilding.Functions)
            {
              if (!function.RelatedBuildingMode.IsPerkLocked())
                HighlightDeposit(deposit, function.Resources, PCWorldViewController.EInteractionState.Default, PCBuildingRange.RangeType.FullRange);
            }
          }
        }
      }

      // Structures without a view are skipped. Billboards use the highlight color only in the
      // Highlighted or Selected state.
      void HighlightDeposit(PCStructureInstance structureInstance, PCResourceSet products, PCWorldViewController.EInteractionState state, PCBuildingRange.RangeType rangeType)
      {
        var viewStructure = WorldViewConstructor.GetViewForStructure(structureInstance);
        if (!viewStructure)
          return;

        viewStructure.SetHighlightByRange(rangeType, interactionState: state);

        ShowDepositBillboards(viewStructure, products, state == PCWorldViewController.EInteractionState.Highlighted || state == PCWorldViewController.EInteractionState.Selected, false);
      }

      // Adds one billboard per resource that is both in the set and in the deposit. Hidden
      // deposits show "?" unless forceShowingActualValue is set.
      void ShowDepositBillboards(PCWorldViewStructure viewStructure, PCResourceSet resourcesSet, bool highlightColor, bool forceShowingActualValue)
      {
        if (viewStructure.SafeIsUnityNull() || resourcesSet == null)
          return;

        var depositInstance = viewStructure.Structure.GetResourceDepositInstance();
        if (!depositInstance)
          return;

        foreach (var resource in resourcesSet.ValueByResource.Keys)
        {
          if (!depositInstance.ContainsResource(resource))
            continue;

          int amount = depositInstance.GetResourceAmount(resource, true);
          string amountText = viewStructure.Structure.Visibility == PCTerrainGridTileVisibilityController.Visibility.Hidden && !forceShowingActualValue ? "?" : amount.ToString();

          // Replenishable deposits always get a billboard, even when empty: blue normally, red
          // when empty and highlighted. Non-replenishable deposits get a dark billboard only when
          // their amount is nonzero.
          if (depositInstance.IsReplenishable)
          {
            Color color;
            if (!depositInstance.IsEmpty())
              color = highlightColor ? new Color32(42, 85, 116, 255) : new Color32(42, 85, 116, 185);
            else
              color = highlightColor ? new Color32(235, 64, 52, 255) : new Color32(42, 85, 116, 185);

            viewStructure.Billboards.AddOrRefreshBillboard(EBillboardType.Information, amountText, resource.Icon, color, 1f, true, false, false, null, "", false, EBillboardBackgroundStyle.SquareBgEnabled, ERootBillboardFillerStyle.NoFiller, null, 1f, null);
            // Flags the billboard for removal on the next structure cleanup.
            NeedClearDepositBillboards = true;
          }
          else if (amount != 0)
          {
            Color color = highlightColor ? new Color(0.1f, 0.1f, 0.1f, 1f) : new Color(0.2f, 0.2f, 0.2f, 0.9f);

            viewStructure.Billboards.AddOrRefreshBillboard(EBillboardType.Information, amountText, resource.Icon, color, 1f, true, false, false, null, "", false, EBillboardBackgroundStyle.SquareBgEnabled, ERootBillboardFillerStyle.NoFiller, null, 1f, null);
            NeedClearDepositBillboards = true;
          }
        }

        // Removing before adding stops repeated refreshes of the same deposit from stacking
        // handlers.
        depositInstance.EventNonSerializedDepositResourceValueChanged -= OnHighlightedDepositValueChanged;
        depositInstance.EventNonSerializedDepositResourceValueChanged += OnHighlightedDepositValueChanged;
      }

      // Handles a single value change: it unsubscribes and requests a structures-only refresh,
      // which redraws the billboards with fresh amounts.
      void OnHighlightedDepositValueChanged(PCResourceDepositInstance highlightedDepositInstance)
      {
        if (!highlightedDepositInstance)
          return;

        highlightedDepositInstance.EventNonSerializedDepositResourceValueChanged -= OnHighlightedDepositValueChanged;
        RequestRefresh(true, false);
      }

      void HighlightInteractionArea_ResourceScavenging()
      {
        bool anyHighlighted = false;

        IRangeClient rangeClient;
        // A placed building whose active function exposes a building range uses that range's
        // precomputed active-range structures and returns early.
        if (buildingInstance)
        {
          rangeClient = buildingInstance.ActiveFunction as IRangeClient;
          if (rangeClient != null&& rangeClient.GetBuildingRange())
          {
            foreach (var structureInstance in rangeClient.GetBuildingRange().GetStructureInstancesInActiveRange())
            {
              SetHighlightedForStructure(structureInstance, PCWorldViewController.EInteractionState.Selected, PCBuildingRange.RangeType.ActiveRange, ref anyHighlighted);
            }

            NotifyAnyHighlighted(ref anyHighlighted);
            return;
          }
        }

        var function = selectedBuilding.Functions.First();
        // Otherwise the first function's range is used both as full and active range. The
        // instance's value is used when the building is placed, and the archetype's value for
        // previews.
        int range = buildingInstance ? buildingInstance.GetRangeByFunction(function) : selectedBuilding.GetRangeByFunction(function);
        var rangeData = new PCBuildingRange.RangeData(range, range);
        // Candidates are existing structures whose building's active function provides a citizens
        // holder; each one within full range of the selected coordinates is marked.
        foreach (var depositInstance in existingStructureInstances.Where(s => s.BuildingInstance && s.BuildingInstance.ActiveFunction is IPCBuildingFunctionModuleCitizensHolderProvider))
        {
          if (PCWorldObjectController.IsInRange(rangeData.FullRange, selectedObjectCoords, depositInstance.GridCoords))
          {
            SetHighlightedForStructure(depositInstance, PCWorldViewController.EInteractionState.Selected, PCBuildingRange.RangeType.ActiveRange, ref anyHighlighted);
          }
        }

        NotifyAnyHighlighted(ref anyHighlighted);
      }

      void SetHighlightedForStructure(PCStructureInstance structureInstance, PCWorldViewController.EInteractionState state, PCBuildingRange.RangeType rangeType, ref bool anyHighlighted)
      {
        var viewStructure = WorldViewConstructor.GetViewForStructure(structureInstance);
        if (!viewStructure)
          return;

        viewStructure.SetHighlightByRange(rangeType, interactionState: state);

        anyHighlighted = true;
      }

      // When nothing was marked, queues the no-house-in-range notice into the selection status
      // collection and then asks for that collection to be shown.
      void NotifyAnyHighlighted(ref bool anyHighlighted)
      {
        if (!anyHighlighted)
        {
          PCScreenInfo.RequestMessageWithIdOrAddToCollection(TerrainGridSelectionController.StatusCollection, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_NoHouseInRange, PCTerrainGridSelectionStatus.StatusType.Information);

          PCScreenInfo.RequestMessageWithStatusCollection(TerrainGridSelectionController.StatusCollection);
        }
      }

      void HighlightInteractionArea_WarehouseRange()
      {
        // Only a placed warehouse selected on the map gets this path; previews skip it.
        if (isSelectedStructureOnMap && selectedBuilding != null && buildingInstance != null)
        {
          if (buildingInstance.ActiveFunction is PCBuildingFunctionResourceWarehouse warehouse)
          {
            int range = Defaults.Data.WarehouseRange;
            PCBuildingRange.RangeData warehouseRange = new PCBuildingRange.RangeData(range, range);

            // Tile-only refreshes stop here; structure candidates come from the building manager's
            // warehouse list, not from this range value.
            if (!refreshStructures)
              return;

            Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlightBySelectedBuilding = null;

            var potentialBuildingsInRange = BuildingManager.GetStructuresForWarehouse(buildingInstance);
            HighlightStructuresInWarehouseRange(warehouse, potentialBuildingsInRange, selectedCenterTile, selectedObjectCoords, warehouseRange, onHighlightBySelectedBuilding);
          }
        }
      }

      void HighlightInteractionArea_BuildingRangeAndInfluence()
      {
        // Uses any ranged function of the building; without one there is nothing to show.
        var functionWithRange = selectedBuilding.GetAnyFunctionWithRange();
        if (!functionWithRange)
          return;

        int range = buildingInstance ? buildingInstance.GetRangeByFunction(functionWithRange) : selectedBuilding.GetRangeByFunction(functionWithRange);
        var rangeData = new PCBuildingRange.RangeData(range, range);
        if (isSelectedStructureOnMap)
        {
          // For a selected placed structure, the active range becomes that building's live active
          // value for the service; a placed non-building gets 0.
          rangeData.ActiveRange = buildingInstance ? buildingInstance.GetServiceActiveRangeValue(functionWithRange.ServiceId) : 0;
        }

        // Providers of the same service among existing structures; they are used to judge each
        // service user against every provider.
        var serviceStructures = existingStructureInstances.Where(s => ((PCBuilding)s.GetBuildableArchetype()).ContainsFunctionWithService(functionWithRange.Service)).ToList();

        if (!refreshStructures)
          return;

        var serviceFunction = functionWithRange.GetService();

        Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlightBySelectedBuilding = null;
        // Previews only: buildings that need this service and are not yet in range of it get a
        // green service billboard, plus a one-shot handler that restores their normal
        // needed-service billboard on the next structure refresh.
        if (objToBuild != null)
        {
          onHighlightBySelectedBuilding += (rangeType, highlightedBuilding) =>
          {
            if ((highlightedBuilding.GetBuildableArchetype() as PCBuilding)?.GetServiceNeeded() == serviceFunction && !highlightedBuilding.FunctionsInfluencesCache.IsInRangeOfService(serviceFunction))
            {
              var worldViewBase = WorldViewConstructor.GetViewForStructure(highlightedBuilding);
              worldViewBase.Billboards.AddServiceBillboard(functionWithRange.GetService(), string.Empty, Color.green, 1f);

              void RefreshNeededServiceBillboard()
              {
                worldViewBase.RefreshNeededServiceBillboard(false);
                OnStructuresRefreshRangesEvent -= RefreshNeededServiceBillboard;
              }

              OnStructuresRefreshRangesEvent += RefreshNeededServiceBillboard;
            }
          };
        }

        HighlightStructuresInServiceRange(serviceFunction, serviceStructures, existingStructureInstances, selectedCenterTile, selectedObjectCoords, rangeData, onHighlightBySelectedBuilding);
      }

      void HighlightInteractionArea_Services()
      {
        // Service billboards and service givers change only on structure refreshes.
        if (!refreshStructures)
          return;

        EnableServiceBillboardsRelatedToBuilding(selectedBuilding, existingStructureInstances);

        Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null;
        if (objToBuild != null)
        {
          // For a preview that needs a service, a red billboard on the preview marks the need, and
          // the callback adds a green one when a service giver reaches it with active range.
          var serviceNeeded = selectedBuilding?.GetServiceNeeded();
          if (serviceNeeded)
          {
            objToBuild.Billboards.AddServiceBillboard(serviceNeeded, string.Empty, Color.red, 1f);
            onHighlight += OnServiceGiverHighlighted;
          }
        }

        // Service givers are judged against the selected building's coordinates and center tile.
        HighlightServiceGivers(selectedBuilding, selectedStructureOnMap, selectedObjectCoords, selectedCenterTile, existingStructureInstances, onHighlight);

        void OnServiceGiverHighlighted(PCBuildingRange.RangeType rangeType, PCStructureInstance highlightedBuilding)
        {
          if (rangeType == PCBuildingRange.RangeType.ActiveRange)
            objToBuild.Billboards.AddServiceBillboard(selectedBuilding.GetServiceNeeded(), string.Empty, Color.green, 1f);

          onHighlight -= OnServiceGiverHighlighted;
        }
      }
    }

    // >>>> SERVICE RANGES

    private void EnableServiceBillboardsRelatedToBuilding(PCBuilding relatedBuilding, List<PCStructureInstance> structures)
    {
      void DisplaySameServices()
      {
        var function = relatedBuilding.GetAnyFunctionWithRange();
        if (!function)
          return;

        var service = function.GetService();
        if (!service)
          return;

        // The preview itself also shows the service it provides, using the grid manager's service
        // icon color.
        if (TerrainGridSelectionController.IsSomethingChosenToBuild())
        {
          var objToBuild = TerrainGridSelectionController.GetObjectToBuild();
          objToBuild?.Billboards.AddServiceBillboard(service, string.Empty, TerrainGridManager.BuildingServiceIconColor, 1f);
        }

        // Structures offering the same service are marked only while the default view is active.
        if (DefaultView.Value.IsActiveView())
        {
          foreach (var structure in structures)
          {
            if (((PCBuilding)structure.GetBuildableArchetype()).ContainsFunctionWithService(service))
              AddServiceBillboardToStructure(structure, service);
          }
        }
      }

      void DisplayNeededServices()
      {
        // Marks every structure able to provide the service the building needs.
        var serviceNeeded = relatedBuilding?.GetServiceNeeded();
        if (serviceNeeded)
        {
          foreach (var structure in structures)
          {
            if (((PCBuilding)structure.GetBuildableArchetype()).ContainsFunctionWithService(serviceNeeded))
              AddServiceBillboardToStructure(structure, serviceNeeded);
          }
        }
      }

      void DisplayCitizenServices()
      {
        // Citizen services matter only for shacks and shelters.
        if (!relatedBuilding.IsShackOrShelter())
          return;

        for (int i = 0, count = structures.Count; i < count; i++)
        {
          var structure = structures[i];
          var function = ((PCBuilding)structure.GetBuildableArchetypeUnsafe()).GetAnyFunctionWithRange();
          if (function)
          {
            var service = function.GetService();
            if (service && service.IsCitizenService())
              AddServiceBillboardToStructure(structure, service);
          }
        }
      }

      void AddServiceBillboardToStructure(PCStructureInstance structure, PCBuildingService service)
      {
        var worldViewBase = WorldViewConstructor.GetViewForStructure(structure);
        // Built structures use the service icon color; others, such as those under construction,
        // are shown gray.
        worldViewBase.Billboards.AddServiceBillboard(service, string.Empty, structure.IsBuiltStructure() ? TerrainGridManager.BuildingServiceIconColor : Color.gray, 1f);
      }

      DisplaySameServices();
      DisplayNeededServices();
      DisplayCitizenServices();
    }

    /// <summary>
    /// Each view is asked to drop the service billboards tied to that structure's own building
    /// archetype; views that are null or destroyed are skipped.
    /// </summary>
    private void RefreshServiceBillboards(List<PCStructureInstance> structures)
    {
      foreach (var structure in structures)
      {
        var worldViewBase = WorldViewConstructor.GetViewForStructure(structure);
        if (!worldViewBase.SafeIsUnityNull())
        {
          worldViewBase.Billboards.RemoveAnyServiceBillboardProvidedByBuilding(structure.GetBuildableArchetype() as PCBuilding);
        }
      }
    }

    /// <summary>
    /// For each structure exposing range info, full-range tiles are painted first and active-range
    /// tiles on top. A full range of zero skips both.
    /// </summary>
    private void HighlightServiceArea(List<PCStructureInstance> structures, PCBuildingService service)
    {
      foreach (var structure in structures)
      {
        if (structure.GetStructureContent() is IPCBuildingServiceGridRangeInfoProvider rangeProvider)
        {
          var rangeData = rangeProvider.GetServiceRangeData(service);
          if (rangeData.FullRange > 0)
          {
            AddSectionsInRangeToInteractionTexture(structure, rangeData.FullRange, rangeProvider.GetServiceFullRangeTiles(service), PCBuildingRange.RangeType.FullRange);

            if (rangeData.ActiveRange > 0)
              AddSectionsInRangeToInteractionTexture(structure, rangeData.ActiveRange, rangeProvider.GetServiceActiveRangeTiles(service), PCBuildingRange.RangeType.ActiveRange);
          }
        }
      }
    }

    private void HighlightServiceGivers(PCBuilding serviceTarget, PCStructureInstance serviceTargetInstance, PCWorldObjectGridCoords serviceTargetCoords, PCTerrainGridTile selectedCenterTile, List<PCStructureInstance> potentialServiceGivers, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      // Shacks and shelters look for citizen services; any other building needs its function's
      // service id to be set.
      bool isCitizenNeed = serviceTarget.IsShackOrShelter();
      string requiredService = serviceTarget?.GetFunction().ServiceNeededId;
      if (isCitizenNeed || !requiredService.IsNullOrEmpty())
      {
        for (int i = 0, count = potentialServiceGivers.Count; i < count; i++)
        {
          var potentialServiceGiver = potentialServiceGivers[i];
          // Skips the giver whose center tile is the selected one, so the selection is never
          // counted as serving itself.
          if (potentialServiceGiver.CenterTile == selectedCenterTile)
            continue;

          HighlightServiceGiver(serviceTarget, serviceTargetInstance, serviceTargetCoords, potentialServiceGiver, requiredService, onHighlight);
        }
      }
    }

    private void HighlightServiceGiver(PCBuilding serviceUserArchetype, PCStructureInstance serviceTargetInstance, PCWorldObjectGridCoords serviceTargetCoords, PCStructureInstance serviceGiver, string requiredService = null, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      PCBuildingFunction serviceGiverFunction = null;
      var potentialServiceGiverArchetype = serviceGiver.GetBuildableArchetypeUnsafe() as PCBuilding;
      // With no required service, a giver qualifies only when its ranged function provides a
      // citizen service; otherwise the function is looked up by the required service id.
      if (requiredService.IsNullOrEmpty())
      {
        var anyFunctionWithRange = potentialServiceGiverArchetype.GetAnyFunctionWithRange();
        if (!anyFunctionWithRange || !anyFunctionWithRange.GetService().IsCitizenService())
          return;

        serviceGiverFunction = anyFunctionWithRange;
      }
      else
      {
        serviceGiverFunction = potentialServiceGiverArchetype.GetFunctionByService(requiredService);
      }

      if (!serviceGiverFunction)
        return;

      var worldViewBase = WorldViewConstructor.GetViewForStructure(serviceGiver);
      // Marks the giver with the service-giver highlight color before the range test.
      worldViewBase.HighlightActiveRangeColor = PCWorldViewStructure.HighlightActiveRangeColorServiceGiver;

      // When the target is placed and the giver is a building instance, the giver's own tracked
      // range lists decide; otherwise the giver's range data is tested against the target's
      // coordinates.
      if (serviceTargetInstance != null && serviceGiver.GetStructureContent() is PCBuildingInstance buildingInstance)
      {
        HighlightStructureInRange(buildingInstance, serviceTargetInstance, serviceGiver, serviceGiverFunction.GetService(), onHighlight);
      }
      else if (serviceGiver.GetStructureContent() is IPCBuildingServiceGridRangeInfoProvider rangeInfoProvider)
      {
        var rangeData = rangeInfoProvider.GetServiceRangeData(serviceGiverFunction.GetService());
        TryHighlightStructureInRange(serviceGiver, rangeData, serviceGiver.GridCoords, serviceTargetCoords, onHighlight);
      }
    }

    private void HighlightStructuresInServiceRange(PCBuildingService service, List<PCStructureInstance> serviceStructures, List<PCStructureInstance> potentialServiceUsers, PCTerrainGridTile selectedCenterTile, PCWorldObjectGridCoords selectedBuildingCoords, PCBuildingRange.RangeData selectedBuildingRangeData, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlightBySelectedBuilding)
    {
      bool isCitizenNeed = service.IsCitizenService();
      // Service users are shacks and shelters for citizen services, otherwise buildings whose
      // function needs this service id, excluding the selection itself.
      foreach (var serviceUser in potentialServiceUsers.Where((structureInstance) =>
      {
        if (structureInstance.GetBuildableArchetype() is PCBuilding archetype)
        {
          bool isNeedTypeMatching = false;
          if (isCitizenNeed)
          {
            isNeedTypeMatching = archetype.IsShackOrShelter();
          }
          else
          {
            isNeedTypeMatching = archetype?.GetFunction().ServiceNeededId == service.GetId();
          }
          return isNeedTypeMatching && structureInstance.CenterTile != selectedCenterTile;
        }

        return false;
      }))
      {
        var worldViewBase = WorldViewConstructor.GetViewForStructure(serviceUser);
        worldViewBase.HighlightActiveRangeColor = PCWorldViewStructure.HighlightActiveRangeColorServiceUser;

        // Each user is tested first against the selected building's range around its coordinates,
        // and then against every provider of the same service, each of which may set its highlight
        // again.
        HighlightStructureInRange(serviceUser, selectedBuildingRangeData, selectedBuildingCoords, onHighlightBySelectedBuilding);
        serviceStructures.ForEach(structureInstance =>
        {
          HighlightStructureInRange(structureInstance, serviceUser, service);
        });
      }
    }


    // >>> MISC

    private void HighlightStructuresInWarehouseRange(PCBuildingFunctionResourceWarehouse warehouse, List<PCStructureInstance> potentialBuildingsInRange, PCTerrainGridTile selectedCenterTile, PCWorldObjectGridCoords selectedBuildingCoords, PCBuildingRange.RangeData selectedBuildingRangeData, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlightBySelectedBuilding)
    {
      // Construction and deconstruction sites are always included. Deposit buildings, warehouses
      // and scavenger camps are excluded, and other buildings count only when they are in range of
      // this warehouse's building.
      foreach (var structureInstance in 
        potentialBuildingsInRange
        .Where((structureInstance) =>
        {
          var buildingInstance = structureInstance.BuildingInstance;
          if (!buildingInstance)
          {
            var construction = structureInstance.GetStructureContent();
            if ((construction is PCConstructionCommand) || (construction is PCDeconstructionCommand))
              return true;

            return false;
          }

          if (structureInstance.IsResourceDepositBuilding())
            return false;

          if ((buildingInstance.ActiveFunction is PCBuildingFunctionResourceWarehouse) || (buildingInstance.ActiveFunction is PCBuildingFunctionScavengerCamp))
            return false;

          if (buildingInstance.IsInRangeOfStorageBuilding(warehouse.BuildingInstance))
            return true;

          return false;
        }))
      {
        var worldViewBase = WorldViewConstructor.GetViewForStructure(structureInstance);

        if (worldViewBase)
        {
          worldViewBase.HighlightActiveRangeColor = PCWorldViewStructure.HighlightActiveRangeColorServiceUser;

          // Every match is marked as active range in the service-user color.
          HighlightStructure(structureInstance, PCBuildingRange.RangeType.ActiveRange, onHighlightBySelectedBuilding);
        }
      }
    }

    /// <summary>
    /// A built building owner uses its tracked range lists; any other owner that exposes range data
    /// falls back to a coordinate test from its grid position.
    /// </summary>
    private void HighlightStructureInRange(PCStructureInstance rangeOwner, PCStructureInstance rangeTarget, PCBuildingService service, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      if (rangeOwner.IsBuiltStructure() && rangeOwner.GetStructureContent() is PCBuildingInstance buildingInstance)
      {
        HighlightStructureInRange(buildingInstance, rangeTarget, rangeTarget, service, onHighlight);
      }
      else if (rangeOwner.GetStructureContent() is IPCBuildingServiceGridRangeInfoProvider rangeInfoProvider)
      {
        HighlightStructureInRange(rangeTarget, rangeInfoProvider.GetServiceRangeData(service), rangeOwner.GridCoords, onHighlight);
      }
    }

    private void HighlightStructureInRange(PCStructureInstance instanceToHighlight, PCBuildingRange.RangeData rangeData, PCWorldObjectGridCoords rangeOwnerCoords, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      TryHighlightStructureInRange(instanceToHighlight, rangeData, rangeOwnerCoords, instanceToHighlight.GridCoords, onHighlight);
    }

    private void HighlightStructureInRange(PCBuildingInstance rangeOwner, PCStructureInstance rangeTarget, PCStructureInstance instanceToHighlight, PCBuildingService service, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      // Active membership is checked first, so a target in both lists counts as active range. A
      // target in neither leaves the type null, and no highlight is set.
      var customRange = rangeOwner.GetServiceRange(service);
      if (customRange != null)
      {
        PCBuildingRange.RangeType? highlightType = null;
        if (customRange.GetStructureInstancesInActiveRange().Contains(rangeTarget))
        {
          highlightType = PCBuildingRange.RangeType.ActiveRange;
        }
        else if (customRange.GetStructureInstancesInFullRange().Contains(rangeTarget))
        {
          highlightType = PCBuildingRange.RangeType.FullRange;
        }

        HighlightStructure(instanceToHighlight, highlightType, onHighlight);
      }
    }

    private void HighlightStructure(PCStructureInstance instanceToHighlight, PCBuildingRange.RangeType? highlightType, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      // The callback runs before the view is updated and runs even when the structure has no view.
      if (highlightType != null)
      {
        onHighlight?.Invoke(highlightType.Value, instanceToHighlight);

        var viewStructure = WorldViewConstructor.GetViewForStructure(instanceToHighlight);
        if (viewStructure)
          viewStructure.SetHighlightByRange(highlightType, interactionState: PCWorldViewController.EInteractionState.Selected);
      }
    }

    /// <summary>
    /// Returns true whenever the target is within full range, even if its view is missing. Example:
    /// with FullRange 5 and ActiveRange 3, a target IsInRange accepts at 5 but not at 3 gets
    /// FullRange, and one accepted at 3 gets ActiveRange.
    /// </summary>
    private bool TryHighlightStructureInRange(PCStructureInstance instanceToHighlight, PCBuildingRange.RangeData rangeData, PCWorldObjectGridCoords rangeOwnerCoords, PCWorldObjectGridCoords targetCoords, Action<PCBuildingRange.RangeType, PCStructureInstance> onHighlight = null)
    {
      if (PCWorldObjectController.IsInRange(rangeData.FullRange, rangeOwnerCoords, targetCoords))
      {
        var rangeType = PCBuildingRange.RangeType.FullRange;

        // Active range is tested only inside the full-range check, so a target outside the full
        // range returns false even when the active range is larger.
        if (PCWorldObjectController.IsInRange(rangeData.ActiveRange, rangeOwnerCoords, targetCoords))
          rangeType = PCBuildingRange.RangeType.ActiveRange;

        onHighlight?.Invoke(rangeType, instanceToHighlight);

        var viewStructure = WorldViewConstructor.GetViewForStructure(instanceToHighlight);

        if (viewStructure)
          viewStructure.SetHighlightByRange(rangeType, interactionState: PCWorldViewController.EInteractionState.Selected);
        else
          Debug.LogWarning("There is no viewStructure for " + instanceToHighlight);

        return true;
      }

      return false;
    }
  }
}
