/*
 * Groups resource-deposit billboards into on-screen clusters once the camera is pulled back far
 * enough, showing one label per cluster with the member count. LateUpdate drives it: when the zoom
 * test fails it undoes grouping, otherwise it rebuilds when nothing is grouped or the static
 * refresh flag is set. A rebuild runs CleanupGroups on the old Groups, then RecreateGroups buckets
 * billboards by icon sprite, background color and grid cell, then RefreshGroup shows one label per
 * cell and hides the rest. Each label's BillboardsGroupElement flag, set by RefreshGroup and
 * cleared by CleanupGroups, marks it as handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using PC.WorldView;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCBillboardsClusterManager : MonoBehaviour
    {
        /// <summary>
        /// Billboards sharing one icon sprite, split further by background color; built only as an
        /// intermediate step of RecreateGroups.
        /// </summary>
        public class SpriteGroup
        {
            /// <summary>
            /// Sprite of a billboard
            /// </summary>
            public Sprite Sprite { get; }

            /// <summary>
            /// The same sprites but grouped by background color 
            /// </summary>
            public IEnumerable<IGrouping<Color, PCBillboardLabel>> ColorGroups { get; }
            
            public SpriteGroup(Sprite sprite, IEnumerable<IGrouping<Color, PCBillboardLabel>> colorGroups)
            {
                Sprite = sprite;
                ColorGroups = colorGroups;
            }
        }
        
        public class Group
        {
            /// <summary>
            /// Billboards whose truncated position falls in one cell, in the order
            /// AllResourceDepositBillboards yields them; RefreshGroup makes the first usable one
            /// the visible representative.
            /// </summary>
            public List<PCBillboardLabel> labels;
            public Vector3 center;
        }

        [Inject] private PCDefaults Defaults = default;
        [Inject] private PCTerrainGridManager TerrainGridManager = default;

        /// <summary>
        /// Keyed by the icon/color grouping, then by the cell. A rebuild creates new grouping
        /// keys, so entries from an earlier build are never reused.
        /// </summary>
        public Dictionary<IGrouping<Color, PCBillboardLabel>, Dictionary<Vector2Int, Group>> Groups
            = new Dictionary<IGrouping<Color, PCBillboardLabel>, Dictionary<Vector2Int, Group>>();

        private bool IsAnyGroup => Groups != null && Groups.Count > 0;
        /// <summary>
        /// Static, so every instance reads the same flag and the first one that rebuilds clears it;
        /// while grouping is not shown it stays set.
        /// </summary>
        private static bool ForceRefresh = false;
        [SerializeField] private float DesiredCameraHeight = 0f;

        public static void MarkToRefresh()
        {
            ForceRefresh = true;
        }

        private void RecreateGroups()
        {
            // Callers must run CleanupGroups first: once the old dictionary is cleared, labels
            // still flagged as group elements can no longer be reached and RefreshGroup would skip
            // them.
            Groups.Clear();
            
            var resourceDepositBillboards = PCBillboardLabel.AllResourceDepositBillboards;
            if (resourceDepositBillboards.Count <= 0)
                return;
            
            var cluster = resourceDepositBillboards.GroupBy(
                a => a.IconSpriteRenderer.sprite, (sprite, billboards) =>
                    new SpriteGroup(
                        sprite,
                        billboards.GroupBy(a => a.BackgroundSpriteRenderer.color)));

            // Cell edge in world units; it must round to at least 1, because the integer division
            // below throws DivideByZeroException on 0. Example: rescaler 2 and
            // BillboardsClusterSize 15 give 30.
            var clusterSize = Mathf.RoundToInt(TerrainGridManager.LegacyWorldRescaler * Defaults.BillboardsClusterSize);
            foreach (var spriteGroup in cluster)
            {
                foreach (var colorGroup in spriteGroup.ColorGroups)
                {
                    var groups = new Dictionary<Vector2Int, Group>();
                    Groups.Add(colorGroup, groups);

                    foreach (var data in colorGroup)
                    {
                        var position = data.ParentTransform.position;
                        // Casting to int truncates toward zero, so cells either side of 0 merge.
                        // For example, x=-5 and x=5 with size 10 both give 0.
                        var hash = new Vector2Int((int) position.x / clusterSize, (int) position.z / clusterSize);
                        
                        if(groups.TryGetValue(hash, out var group))
                            group?.labels.Add(data);
                        else
                            groups.Add(hash, new Group()
                            {
                                labels = new List<PCBillboardLabel>(){data}
                            });
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // When zoomed in, flagged labels are restored with their count text cleared and the
            // dictionary emptied, so the next zoom out takes the rebuild branch below.
            if (!ShouldShowInGroups())
            {
                if (IsAnyGroup)
                {
                    CleanupGroups(true);
                    Groups.Clear();
                }
                return;
            }
            
            if (!IsAnyGroup || ForceRefresh)
            {
                CleanupGroups(false);
                RecreateGroups();
                RefreshGroup();
                ForceRefresh = false;
            }
        }

        private bool ShouldShowInGroups()
        {
            // The camera's local z is negated into a distance, and grouping shows once it reaches
            // the scaled threshold. Example: DesiredCameraHeight 50 and rescaler 2 need z at -100
            // or lower.
            return DesiredCameraHeight * TerrainGridManager.LegacyWorldRescaler <= -RTS_Camera.Instance.LastLocalPosition.z;
        }
        
        private void RefreshGroup()
        {
            foreach (var colorGroup in Groups.Values)
            {
                foreach (var group in colorGroup.Values)
                {
                    var hasFirstEntry = false;
                    var count = group.labels.Count();
                    // The count includes null and already flagged entries in the cell, so a cell
                    // of three shows "3" on its shown label, while a lone label gets an empty
                    // string.
                    var text = count > 1 ? count.ToString() : "";
                    foreach (var label in group.labels)
                    {
                        // Already flagged labels are skipped whole, keeping their renderer state,
                        // and do not become the cell's representative.
                        if(label == null || label.BillboardsGroupElement)
                            continue;
                        
                        label.BillboardsGroupElement = true;
                        foreach (var renderer in label.Renderers)
                        {
                            if (!hasFirstEntry)
                            {
                                if(!renderer.enabled)
                                    renderer.enabled = true;
                            }
                            else
                            {
                                if(renderer.enabled)
                                    renderer.enabled = false;
                            }
                        }
                        
                        if (!hasFirstEntry && label.GetCurrentString != text)
                            label.Refresh(text);

                        hasFirstEntry = true;
                    }
                }
            }
        }

        public void CleanupGroups(bool resetText)
        {
            foreach (var colorGroup in Groups)
            {
                foreach (var group in colorGroup.Value)
                {
                    foreach (var label in group.Value.labels)
                    {
                        if(label == null || !label.BillboardsGroupElement)
                            continue;

                        // Labels whose component is disabled keep their renderers as they are; for
                        // enabled ones, resource-deposit billboards get renderers turned off and
                        // any other label gets them turned on.
                        if (label.BillboardsGroupElement && label.enabled)
                        {
                            var enabled = !label.IsResourceDepositBillboard;
                            foreach (var renderer in label.Renderers)
                            {
                                if(renderer.enabled != enabled)
                                    renderer.enabled = enabled;
                            }
                        }
                            
                        label.BillboardsGroupElement = false;
                        if(resetText)
                            label.Refresh("");
                        label.UpdateVisuals(false);
                    }
                }
            }
        }
    }
}
