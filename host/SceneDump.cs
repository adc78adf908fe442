/*
 * Writes the scene as indented text, two spaces for each level. Write walks each object from the
 * root it is given, or from every active scene root when given none. For each object it writes the
 * name and then every component's details, joined by " | ". Details picks the main fact of each
 * component. It also adds selection and navigation facts for selectables and the world facts from
 * WorldDetails. Grids, world views, capsules and billboards have their own helpers. Unity's
 * truthiness is used throughout, so a destroyed sprite or selectable prints as "none".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.Host
{
    /// <summary>
    /// The stand-in screen: each active object, indented under its parent, with what it shows; a
    /// hidden view, a window not shown, a canvas turned off, an inactive object asked for are marked
    /// so; world objects show their place, animation, sound and particles.
    /// </summary>
    public static class SceneDump
    {
        public static string Write(GameObject root)
        {
            var text = new StringBuilder();
            // Object.FindObjectsOfType skips inactive objects, so with no root given only the
            // active top-level objects are walked.
            var roots = root != null ? new[] { root } : Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
            foreach (var gameObject in roots)
            {
                Write(gameObject, 0, text);
            }
            return text.ToString();
        }

        private static void Write(GameObject gameObject, int depth, StringBuilder text)
        {
            if (!gameObject.activeInHierarchy)
            {
                // An inactive object is listed only if it is the root asked for, or if it is a
                // view hidden under an active parent. Its children are never walked.
                if (depth == 0 || gameObject.transform.parent != null && gameObject.transform.parent.gameObject.activeInHierarchy && gameObject.GetComponent<PCUIView>() != null)
                {
                    text.Append(' ', depth * 2).Append(gameObject.name).AppendLine(" | not shown");
                }
                return;
            }
            // The detail list is appended on the same line as the name, for example "Button |
            // image Frame | not interactable".
            text.Append(' ', depth * 2).Append(gameObject.name);
            foreach (var detail in Details(gameObject))
            {
                text.Append(" | ").Append(detail);
            }
            text.AppendLine();
            foreach (Transform child in gameObject.transform)
            {
                Write(child.gameObject, depth + 1, text);
            }
        }

        private static IEnumerable<string> Details(GameObject gameObject)
        {
            // Cases are tried in order, so a component matching an earlier case never reaches a
            // later one; the selectable and world checks after the switch still run for every
            // component.
            foreach (var component in gameObject.GetComponents<Component>())
            {
                switch (component)
                {
                    case TMP_Text label when label.enabled:
                        yield return $"text \"{label.text}\"";
                        // A white label prints no colour; a label coloured (1, 0.5, 0) adds
                        // "colour 1 0.5 0".
                        if (label.color != Color.white)
                        {
                            yield return $"colour {label.color.r:0.###} {label.color.g:0.###} {label.color.b:0.###}";
                        }
                        break;
                    case TextMesh mesh:
                        yield return $"text \"{mesh.text}\"";
                        break;
                    case Image image when image.enabled:
                        // The fill is printed only when below 1, so an image filled a quarter of
                        // the way reads "image Bar fill 0.25".
                        yield return image.fillAmount < 1f ? $"image {SpriteName(image.sprite)} fill {image.fillAmount:0.##}" : $"image {SpriteName(image.sprite)}";
                        break;
                    case Toggle toggle:
                        yield return $"toggle {(toggle.isOn ? "on" : "off")}";
                        break;
                    case Slider slider:
                        yield return $"slider {slider.value:0.##}";
                        break;
                    // A fully opaque group prints nothing.
                    case CanvasGroup group when group.alpha < 1f:
                        yield return $"alpha {group.alpha:0.##}";
                        break;
                    case Canvas canvas when !canvas.enabled:
                        yield return "canvas off";
                        break;
                    case CanvasScaler scaler:
                        yield return $"reference {scaler.referenceResolution.x:0.##}x{scaler.referenceResolution.y:0.##}";
                        break;
                    case TMP_Dropdown dropdown:
                        yield return $"option {dropdown.value}";
                        break;
                    case RawImage rawImage when rawImage.enabled:
                        yield return "raw image";
                        break;
                    // A rectangle left at 100x100 and anchored at zero prints nothing; one moved
                    // to 20,0 prints "at 20,0 size 100x100".
                    case RectTransform rect when rect.sizeDelta != DefaultSize || rect.anchoredPosition != Vector2.zero:
                        yield return $"at {rect.anchoredPosition.x:0.##},{rect.anchoredPosition.y:0.##} size {rect.sizeDelta.x:0.##}x{rect.sizeDelta.y:0.##}";
                        break;
                    case PC.WorldView.PCSunLight sun:
                        yield return $"sun {sun.transform.eulerAngles.x:0.#} {(sun.enabled ? "up" : "down")}";
                        break;
                    // The property pattern also fails when there is no billboard, so a missing one
                    // prints nothing.
                    case PC.WorldView.PCWorldViewController worldView when worldView.ComebackCameraBillboard is { Visible: true }:
                        yield return "billboard come back";
                        break;
                    // The material is read through a private field, and the atlas is printed only
                    // when its vector is not all zeros.
                    case PCUIFlagMaterialController flag when FlagMaterial.GetValue(flag) is Material material && material.GetVector("TextureAtlasData") != default(Vector4):
                        var atlas = material.GetVector("TextureAtlasData");
                        yield return $"flag atlas ({atlas.x:0.##}, {atlas.y:0.##}, {atlas.z:0.##}, {atlas.w:0.##})";
                        break;
                    case Assets.Scripts.UI.PCTerrainGridVisualisation grid:
                        foreach (var detail in GridDetails(grid))
                        {
                            yield return detail;
                        }
                        break;
                    case PC.WorldView.PCWorldViewBuilding building:
                        yield return building.IsBuilt ? "built" : $"progress {building.Progress:0.##}";
                        break;
                    case PC.WorldView.PCWorldViewBase view:
                        foreach (var detail in WorldViewDetails(view))
                        {
                            yield return detail;
                        }
                        break;
                    case PC.TerrainGrid.AStarCapsule capsule:
                        if (capsule.ClimbingController.IsClimbing)
                        {
                            yield return "climbing";
                        }
                        // The capsule's billboards also come from a private field; a null value
                        // there yields no billboard lines.
                        foreach (var detail in BillboardDetails(CapsuleBillboards.GetValue(capsule) as PC.WorldView.PCBillboards))
                        {
                            yield return detail;
                        }
                        break;
                    // Both labels share one body and each keeps its own condition, so a shown
                    // window or overlay adds nothing.
                    case PCUIViewExpanded window when !window.IsShown:
                    case PCUIViewOverlay overlay when !overlay.IsShown:
                        yield return "not shown";
                        break;
                }
                // These checks run after the switch for every component, so a selectable is marked
                // even when a case above already described it.
                if (component is Selectable selectable && !selectable.interactable)
                {
                    yield return "not interactable";
                }
                if (component is Selectable && UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject == gameObject)
                {
                    yield return "selected";
                }
                if (component is Selectable linked && linked.navigation.mode == Navigation.Mode.Explicit)
                {
                    // Only explicit navigation is printed, naming the targets up and down, or
                    // "none" where a target is missing.
                    yield return $"up {SelectableName(linked.navigation.selectOnUp)} down {SelectableName(linked.navigation.selectOnDown)}";
                }
                // The object's own Transform also passes through here, which is how world objects
                // get their place, turn and scale.
                foreach (var detail in WorldDetails(component))
                {
                    yield return detail;
                }
            }
        }

        /// <summary>
        /// The billboards over a capsule walking in the world.
        /// </summary>
        private static readonly System.Reflection.FieldInfo CapsuleBillboards = typeof(PC.TerrainGrid.AStarCapsule).GetField("Billboards", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// The shared material a flag puts its emblem on.
        /// </summary>
        private static readonly System.Reflection.FieldInfo FlagMaterial = typeof(PCUIFlagMaterialController).GetField("FlagMaterial", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// The size a new rectangle has; a rectangle is shown with its place and size once either changed.
        /// </summary>
        private static readonly Vector2 DefaultSize = new Vector2(100f, 100f);

        private static string SelectableName(Selectable selectable) => selectable ? selectable.name : "none";

        /// <summary>
        /// A world view shows its model's tint (the channels its shader reads; none while its own
        /// colours show) and its billboards' labels, as a walking capsule shows its billboards.
        /// </summary>
        private static IEnumerable<string> WorldViewDetails(PC.WorldView.PCWorldViewBase view)
        {
            // With no objects the colour is black, and black or white prints nothing, so only a
            // real tint shows.
            var colour = view.Objects.Count > 0 ? view.Objects[0].MeshColor : Color.black;
            if (colour != Color.black && colour != Color.white)
            {
                yield return $"colour {colour.r:0.###} {colour.g:0.###} {colour.b:0.###}";
            }
            foreach (var detail in BillboardDetails(view.Billboards))
            {
                yield return detail;
            }
        }

        /// <summary>
        /// The grid overlay's ranges, its districts' colours and the tiles it marks for the building
        /// being placed, by the marking colour (free, no materials, blocked).
        /// </summary>
        private static IEnumerable<string> GridDetails(Assets.Scripts.UI.PCTerrainGridVisualisation grid)
        {
            var manager = grid.TerrainGridManager;
            if (manager.GridMaterialRangesCount > 0)
            {
                // Only the first GridMaterialRangesCount entries are in use, so the rest of the
                // array is ignored.
                yield return "ranges " + string.Join(" ", manager.GridMaterialRanges.Take(manager.GridMaterialRangesCount).Select(r => $"({r.x:0.##}, {r.y:0.##}, {r.z:0.##}, {r.w:0.##})"));
            }
            var districtTiles = PC.TerrainGrid.PCTerrainGridController.Instance.AllTiles().Where(t => t.GetClusterOnTile()).ToList();
            // The red channel is scaled to a whole number, so a red of 0.5 prints as 128 beside
            // the district's name. Repeats of the same name and value collapse to one entry.
            var districts = districtTiles.Select(t => $"{t.GetClusterOnTile().GetClusterName()} {t.ClusterHighlightCacheData.InteractionPixelColor.r * 256:0}").Distinct().ToList();
            // Districts are listed only if some district tile has a red above zero.
            if (districtTiles.Any(t => t.ClusterHighlightCacheData.InteractionPixelColor.r > 0))
            {
                yield return "district colours " + string.Join(", ", districts);
            }
            var marks = new[] { ("free", manager.BuildingAvailableTile), ("no materials", manager.BuildingAvailableButNoMaterialsTile), ("blocked", manager.BuildingUnavailableTile) };
            var tiles = PC.TerrainGrid.PCTerrainGridController.Instance.AllTiles().Where(t => t.HighlightedByEditingMode == PC.TerrainGrid.PCTerrainGridTile.EHighlightByEditingModeType.CanHighlightInEditMode).ToList();
            foreach (var (name, mark) in marks)
            {
                // A tile counts for a mark when its last pixel colour equals that mark's shader
                // colour. Only tiles that can be highlighted in edit mode are looked at, and each
                // is printed as "[x, y]".
                var marked = tiles.Where(t => t.LastInteractionTexturePixelColor == mark.GetColorForShader()).Select(t => $"[{t.GlobalIndex_X}, {t.GlobalIndex_Y}]").ToList();
                if (marked.Count > 0)
                {
                    yield return $"tiles {name} {string.Join(" ", marked)}";
                }
            }
        }

        /// <summary>
        /// The labels and icons of the billboards shown.
        /// </summary>
        private static IEnumerable<string> BillboardDetails(PC.WorldView.PCBillboards billboards)
        {
            // A null billboard set yields nothing, and hidden billboards are skipped.
            foreach (var billboard in billboards?.Billboards.Where(b => b.Visible) ?? Enumerable.Empty<PC.WorldView.PCBillboardData>())
            {
                // A root billboard with an empty label prints its bottom label instead.
                var label = billboard is PC.WorldView.PCRootBillboardData root && root.LabelString.Length == 0 ? root.BottomLabel : billboard.LabelString;
                yield return $"billboard \"{label}\" {SpriteName(billboard.IconSprite)}";
            }
        }

        /// <summary>
        /// What a world object shows: where it stands, turns and how big it is (when moved from
        /// its parent's place), its animation, its sound, its line's points and its particles.
        /// </summary>
        private static IEnumerable<string> WorldDetails(Component component)
        {
            switch (component)
            {
                // The test is on local values, but the place and turn are printed in world space.
                // A child at its parent's origin prints no place even when the parent has moved.
                case Transform transform when !(transform is RectTransform):
                    if (transform.localPosition != Vector3.zero)
                    {
                        yield return $"at {Vector(transform.position)}";
                    }
                    if (transform.localRotation != Quaternion.identity)
                    {
                        yield return $"turned {Vector(transform.eulerAngles)}";
                    }
                    if (transform.localScale != Vector3.one)
                    {
                        yield return $"scale {Vector(transform.localScale)}";
                    }
                    break;
                case Animator animator when !string.IsNullOrEmpty(animator.GetCurrentAnimatorStateInfo(0).ToString()):
                    yield return $"animation {animator.GetCurrentAnimatorStateInfo(0)}";
                    break;
                case AudioSource audio when audio.isPlaying:
                    // Only a playing source prints, for example "audio Rain volume 0.5 spatial 1".
                    yield return $"audio {(audio.clip ? audio.clip.name : "none")} volume {audio.volume:0.##} spatial {audio.spatialBlend:0.##}";
                    break;
                case LineRenderer line when line.positionCount > 0:
                    yield return $"line {line.positionCount} points";
                    break;
                case ParticleSystem particles:
                    // Only the constant emission rate is read.
                    yield return $"particles rate {particles.emission.rateOverTime.constant:0.##}";
                    break;
            }
        }

        /// <summary>
        /// Each axis is rounded to two decimals, so (1.234, 0, -2.5) prints as "(1.23, 0, -2.5)".
        /// </summary>
        private static string Vector(Vector3 vector) => $"({vector.x:0.##}, {vector.y:0.##}, {vector.z:0.##})";

        private static string SpriteName(Sprite sprite) => sprite ? sprite.name : "none";
    }
}
