/*
 * Builds a tree UI under its own transform. On injection it clears its children, and once the game
 * manager reports ready (or at once if it already is) it runs Setup, which subclasses extend.
 * Factory methods place nodes, intersections, OR nodes and categories at normalized anchor points
 * inside a parent rect. CreateBranch links a parent to a child and records the link on both, and
 * CreateTree lays out and wires a whole tree from items. Nothing runs automatically in edit mode
 * or when IsManualInitializationOn is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using VM;
using System.Diagnostics;

namespace PC.UI
{
    public class PCUITreeRedirect
    {
        public Vector3 RedirectPosition;
        public PCUITreeNode ParentTreeNode;
        public PCUITreeNode ChildTreeNode;
        public int OrderNumber;
    }
    
    public class PCUITreeContainer : MonoBehaviour
    {
        [Inject]
        private IGameManager GameManager;
        
        [Inject]
        protected GenericMonoFactory NodeFactory;

        public PCUITreeCategory CategoryPrefab;
        public PCUITreeNode NodePrefab;
        public PCUITreeIntersection IntersectionPrefab;
        public PCUITreeNode OrPrefab;
        
        public PCUITreeBranch BranchPrefab;

        public UnityEngine.UI.ToggleGroup TargetToggleGroup;

        public bool IsManualInitializationOn;
        
        /// <summary>
        /// Zenject calls this after injection; if the game is not ready yet, it subscribes and
        /// defers Setup until the ready event.
        /// </summary>
        [Inject]
        protected virtual void Initialize()
        {
            if (!Application.isPlaying || IsManualInitializationOn)
            {
                return;
            }
            
            ClearOnStart();
            
            if (!GameManager.IsGameReadyToPlay())
            {
                GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
                return;
            }
            
            OnGameReadyToPlay();
        }

        protected virtual void OnGameReadyToPlay()
        {
            if (GameManager != null)
            {
                GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
            }
            
            SetupOnStart();
        }
        
        /// <summary>
        /// Unsubscribes in case the ready event never fired before the container was destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (GameManager != null)
            {
                GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
            }
        }

        protected void SetupOnStart()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Setup();
            UnityEngine.Debug.Log(name + " Setup time: " + stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();
        }

        public virtual void Setup()
        {
            Clear();
        }

        /// <summary>
        /// The position's x and y are normalized anchors inside the container. Setting both anchors
        /// to that point with zero offsets collapses the rect onto it, and sizeDelta, set
        /// afterwards, restores the prefab's size around the centred pivot. Example: (0.25, 0.75)
        /// centres the category a quarter across and three quarters up. The label is the ID itself,
        /// and the white tint leaves colours unchanged.
        /// </summary>
        public virtual PCUITreeCategory CreateCategory(Vector3 position, string categoryID)
        {
            PCUITreeCategory node = null;
            
            if (!node)
            {
                node = NodeFactory.Create<PCUITreeCategory>(CategoryPrefab, transform);
            }
            
            var nodeRect = node.transform as RectTransform;
            nodeRect.pivot = new Vector2(0.5f, 0.5f);
            nodeRect.anchorMin = new Vector2(position.x, position.y);
            nodeRect.anchorMax = new Vector2(position.x, position.y);
            nodeRect.offsetMin = Vector2.zero;
            nodeRect.offsetMax = Vector2.zero;
            
            nodeRect.sizeDelta = ((RectTransform) CategoryPrefab.transform).sizeDelta;
            
            node.Setup(categoryID, categoryID, Color.white, null);
            return node;
        }

        /// <summary>
        /// Placed like CreateCategory but under the given parent; node.Setup empties its Branches,
        /// and joining the toggle group lets at most one grouped toggle be on at a time.
        /// </summary>
        public virtual PCUITreeNode CreateNode(Vector3 position, Transform parent)
        {
            PCUITreeNode node = null;

            if (!node)
            {
                node = NodeFactory.Create<PCUITreeNode>(NodePrefab, parent);
            }
            
            var nodeRect = node.transform as RectTransform;
            nodeRect.pivot = new Vector2(0.5f, 0.5f);
            nodeRect.anchorMin = new Vector2(position.x, position.y);
            nodeRect.anchorMax = new Vector2(position.x, position.y);
            nodeRect.offsetMin = Vector2.zero;
            nodeRect.offsetMax = Vector2.zero;
            
            nodeRect.sizeDelta = ((RectTransform) NodePrefab.transform).sizeDelta;
            
            node.Setup();

            if (TargetToggleGroup)
            {
                var toggle = node.GetComponent<UnityEngine.UI.Toggle>();
                
                if (toggle)
                {
                    toggle.group = TargetToggleGroup;
                }
            }

            return node;
        }

        /// <summary>
        /// Turns a normalized anchor point in the container into a world position by placing a
        /// temporary rect there and reading its position; PCUITreeBranch.RedirectPoints expects
        /// world positions. The temporary object is destroyed immediately.
        /// </summary>
        public virtual Vector3 GetRedirectPosition(Vector3 position, Transform parent)
        {
            var tempGameObject = new GameObject("tempGameObject", typeof(RectTransform));
            tempGameObject.SetParent(transform);
            
            var nodeRect = tempGameObject.transform as RectTransform;
            nodeRect.pivot = new Vector2(0.5f, 0.5f);
            nodeRect.anchorMin = new Vector2(position.x, position.y);
            nodeRect.anchorMax = new Vector2(position.x, position.y);
            nodeRect.offsetMin = Vector2.zero;
            nodeRect.offsetMax = Vector2.zero;
            
            nodeRect.sizeDelta = ((RectTransform) NodePrefab.transform).sizeDelta;

            var result = nodeRect.position;

            DestroyImmediate(tempGameObject);
            return result;
        }

        /// <summary>
        /// Placed like CreateNode, but the intersection's Setup is not called.
        /// </summary>
        public virtual PCUITreeIntersection CreateIntersection(Vector3 position, Transform parent)
        {
            PCUITreeIntersection node = null;

            if (!node)
            {
                node = NodeFactory.Create<PCUITreeIntersection>(IntersectionPrefab, parent);
            }
            
            var nodeRect = node.transform as RectTransform;
            nodeRect.pivot = new Vector2(0.5f, 0.5f);
            nodeRect.anchorMin = new Vector2(position.x, position.y);
            nodeRect.anchorMax = new Vector2(position.x, position.y);
            nodeRect.offsetMin = Vector2.zero;
            nodeRect.offsetMax = Vector2.zero;
            
            nodeRect.sizeDelta = ((RectTransform) IntersectionPrefab.transform).sizeDelta;

            if (TargetToggleGroup)
            {
                var toggle = node.GetComponent<UnityEngine.UI.Toggle>();
                
                if (toggle)
                {
                    toggle.group = TargetToggleGroup;
                }
            }

            return node;
        }

        /// <summary>
        /// Placed like CreateNode, without Setup or a toggle group.
        /// </summary>
        public virtual PCUITreeNode CreateOr(Vector3 position, Transform parent)
        {
            PCUITreeNode node = null;

            if (!node)
            {
                node = NodeFactory.Create<PCUITreeNode>(OrPrefab, parent);
            }
            
            var nodeRect = node.transform as RectTransform;
            nodeRect.pivot = new Vector2(0.5f, 0.5f);
            nodeRect.anchorMin = new Vector2(position.x, position.y);
            nodeRect.anchorMax = new Vector2(position.x, position.y);
            nodeRect.offsetMin = Vector2.zero;
            nodeRect.offsetMax = Vector2.zero;
            
            nodeRect.sizeDelta = ((RectTransform) OrPrefab.transform).sizeDelta;

            return node;
        }

        /// <summary>
        /// Puts the branch at the parent node's world position and sets the redirects before Setup.
        /// The parent gains the branch in Branches, but the child keeps only one ParentBranch, so a
        /// later branch to the same child replaces it there.
        /// </summary>
        public virtual PCUITreeBranch CreateBranch(PCUITreeNode childNode, PCUITreeNode parentNode, Transform parent, Vector3[] redirectPositions)
        {
            PCUITreeBranch branch = null;
            
            if (!branch)
            {
                branch = NodeFactory.Create<PCUITreeBranch>(BranchPrefab, parent);
            }
            
            branch.RedirectPoints = redirectPositions;
            branch.transform.position = parentNode.transform.position;
            
            branch.Setup(childNode, parentNode);
            
            parentNode.Branches.Add(branch);
            childNode.ParentBranch = branch;

            return branch;
        }
        
        /// <summary>
        /// Lays out a node for each item, a column per category and a row per step down the parent
        /// chain, with a branch from each parent's node to its child's; the nodes are initialized
        /// once all are joined. Hands back the nodes by item ID.
        /// </summary>
        protected Dictionary<string, TNode> CreateTree<TItem, TNode>(IReadOnlyList<TItem> items, Func<TItem, string> id, Func<TItem, string> category,
            Func<TItem, IEnumerable<string>> parents, Action<TNode, TItem> setup) where TNode : PCUITreeNode
        {
            // Duplicate IDs make ToDictionary throw.
            var byId = items.ToDictionary(id);
            var depths = new Dictionary<string, int>();
            // Depth is memoized: 0 for an item with no parent among the items, otherwise one more
            // than its deepest listed parent. A depth is stored only after its parents resolve, so
            // parent links must not form a cycle.
            int Depth(TItem item) => depths.TryGetValue(id(item), out var depth) ? depth
                : depths[id(item)] = parents(item).Where(byId.ContainsKey).Select(parent => Depth(byId[parent]) + 1).DefaultIfEmpty(0).Max();
            // Columns follow the order in which categories first appear.
            var columns = items.Select(category).Distinct().ToList();
            int rows = items.Select(Depth).DefaultIfEmpty(0).Max() + 1;
            var nodes = new Dictionary<string, TNode>();
            foreach (var item in items)
            {
                // Example: 3 columns, and an item in the second category at depth 1 out of 3 rows,
                // gives (0.5, 0.5); depth 0 sits in the top row.
                var position = new Vector3((columns.IndexOf(category(item)) + 0.5f) / columns.Count, 1f - (Depth(item) + 0.5f) / rows, 0f);
                // The cast requires NodePrefab's component to be a TNode.
                var node = (TNode)CreateNode(position, transform);
                setup(node, item);
                nodes[id(item)] = node;
            }
            foreach (var item in items)
            {
                // Parents not among the items get no branch; an item with several parents gets one
                // branch for each and keeps the last as its ParentBranch.
                foreach (var parent in parents(item).Where(nodes.ContainsKey))
                {
                    CreateBranch(nodes[id(item)], nodes[parent], transform, null);
                }
            }
            // Initialize runs only after every branch exists, so each node sees its full Branches
            // and ParentBranch.
            foreach (var node in nodes.Values)
            {
                node.Initialize();
            }
            return nodes;
        }

        protected void ClearOnStart()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Clear();
            UnityEngine.Debug.Log(name + " Clear time: " + stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();
        }

        /// <summary>
        /// Children are gathered first and destroyed afterwards so the hierarchy is not changed
        /// while it is enumerated; DestroyImmediate also works in edit mode.
        /// </summary>
        public virtual void Clear()
        {
            var list = new List<Transform>();
            foreach (Transform child in transform)
            {
                if (child != transform)
                {
                    list.Add(child);
                }
            }
            
            list.ForEach(t => DestroyImmediate(t.gameObject));
        }
    }
}
