/*
 * Static UI helpers: one reuses a pool of item components to show a data sequence, and one
 * positions tree-view content on a target node.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class PCUIUtils
{
    /// <summary>
    /// Walks fromList in order, reusing toList entries, instantiating the prefab under root when
    /// the pool runs out, and calling setup for each entry. It then deactivates leftover entries
    /// and returns the same list. The prefab object itself is added as the first pool entry if it
    /// is missing. E.g. pool [prefab, a] with three data entries reuses prefab and a and creates b;
    /// a later call with one entry reuses prefab and deactivates a and b.
    /// </summary>
    public static List<T> GameObjectPopulate<T, Y>(T prefab, RectTransform root, IEnumerable<Y> fromList, List<T> toList,
        Action<T, Y> setup) where T : MonoBehaviour
    {
        int i = 0;

        if (!toList.Contains(prefab))
        {
            toList.Add(prefab);
        }

        T item = default;
        foreach (Y d in fromList)
        {
            if (i < toList.Count)
            {
                item = toList[i];
            }
            else
            {
                item = UnityEngine.Object.Instantiate(prefab, root);
                toList.Add(item);
            }

            // Activated before setup so setup works on an active object.
            item.gameObject.SetActive(true);

            setup(item, d);
            i++;
        }

        // Continues from the first unused index; entries are never destroyed, only deactivated, so
        // they can be reused on the next call.
        for (; i < toList.Count; i++)
        {
            T toDisable = toList[i];
            if (toDisable.gameObject.activeSelf)
            {
                toDisable.gameObject.SetActive(false);
            }
        }

        return toList;
    }

    /// <summary>
    /// Finds the target node in the content's local space, shifts it by half the node's width right
    /// and half its height down, and scales it by the content and root scales. It then subtracts
    /// the root position and places the content at the negated result. E.g. with unit scales and
    /// the root at the origin, local (100, -50) and a 40x20 rect give offset (120, -60) and content
    /// position (-120, 60).
    /// </summary>
    public static void CenterTreeViewOnTargetNode(Toggle targetNode, RectTransform scrollableContent,
    float offsetX = 0f, float offsetY = 0f, bool resetScale = true)
    {
        // Reset scale factor of scrollable content
        if (resetScale)
        {
            scrollableContent.localScale = Vector3.one;
        }
        var targetNodePos = targetNode.transform.position;
        var scrollableContentScale = scrollableContent.localScale;
        // Convert toggle target node position to scrollable content local space
        Vector3 targetLocalPosition = scrollableContent.transform.InverseTransformPoint(targetNodePos);

        var root = targetNode.transform.root;
        var rootScale = root.localScale;
        var rootPosition = root.position;
        // Without a RectTransform, a zero-size rect is used, so no half-size shift is applied.
        Rect targetRect = targetNode.GetComponent<RectTransform>() ? targetNode.GetComponent<RectTransform>().rect : new Rect(0f, 0f, 0f, 0f);
        // Calculate the offset from the target node
        Vector3 offset = new Vector3(
            (targetLocalPosition.x + targetRect.width / 2) * (scrollableContentScale.x * rootScale.x) - rootPosition.x + offsetX * (scrollableContentScale.x * rootScale.x),
            (targetLocalPosition.y - targetRect.height / 2) * (scrollableContentScale.y * rootScale.y) - rootPosition.y + offsetY * (scrollableContentScale.y * rootScale.y),
            targetNodePos.z);

        // Set scrollable content position by centering it to target node
        scrollableContent.position = -offset;
    }
}
