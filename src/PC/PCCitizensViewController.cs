/*
 * Pools citizen view objects per visual archetype and hands them out to citizens. Start builds one
 * PCSerializedMonoBehaviourHashSet for each entry in Inventories, keyed by that archetype.
 * CreateCitizenView picks an archetype by gender and the citizen's VisualModelIndex, pulls an
 * instance from that archetype's pool and places it under the given parent. PutBackToHashSet
 * returns an instance through the Archetype stamped on it at pull time. LateUpdate drives every
 * pool each frame: it finishes and schedules deactivations and refills at most one pool per frame.
 * A pull raises HaveToRefillPool, and the refill loop lowers it once an eligible frame finds
 * nothing left to refill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using VM;
using Zenject;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PC
{
    public class PCCitizensViewController : MonoBehaviour
    {

        [Inject] private PCTimeManager TimeManager;
        
        /// <summary>
        /// Uniform local scale multiplier applied to every view returned by CreateCitizenView.
        /// </summary>
        public float CitizenScale = 1;
        [SerializeField] private List<PCCitizenVisualInventory> Inventories = new List<PCCitizenVisualInventory>();
        [SerializeField] private AnimationIdToPropNamesDictionary AnimationIdToPropNames = new AnimationIdToPropNamesDictionary();
        [SerializeField] private SerializableDictionary<string, GameObject> ResourceIdToPrefab = new SerializableDictionary<string, GameObject>();
        
        /// <summary>
        /// Null until Start runs, so CreateCitizenView and PutBackToHashSet need Start to have run
        /// first.
        /// </summary>
        private SerializableDictionary<PCCitizenVisualInventory, PCSerializedMonoBehaviourHashSet> CitizenVisualInventoryHashSet;

        /// <summary>
        /// Set on every pull and cleared by LateUpdate when a refill-eligible frame refills
        /// nothing; starts true so the pools are topped up after startup.
        /// </summary>
        private bool HaveToRefillPool = true;
        /// <summary>
        /// Caps how many pools may refill in a single LateUpdate, counted across all archetypes.
        /// </summary>
        private const int MaxRefillsAtOnce = 1;

        public IReadOnlyList<PCCitizenVisualInventory> GetAllInventories()
        {
            return Inventories;
        }
        
        public IReadOnlyDictionary<string, ListOfPropNames> GetAnimationIdToPropNames()
        {
            return AnimationIdToPropNames;
        }
        
        public IReadOnlyDictionary<string, GameObject> GetResourceIdToPrefab()
        {
            return ResourceIdToPrefab;
        }
        
        public void Start()
        {
            InitHashSets();
        }

        /// <summary>
        /// Each archetype gets its LODs optimized once, then its own pool, which receives this
        /// object as parent plus the instantiation and deactivation callbacks below.
        /// </summary>
        private void InitHashSets()
        {
            CitizenVisualInventoryHashSet = new SerializableDictionary<PCCitizenVisualInventory, PCSerializedMonoBehaviourHashSet>();
            foreach (PCCitizenVisualInventory inventory in Inventories)
            {
                inventory.OptimizeLODs();
                CitizenVisualInventoryHashSet[inventory] = new PCSerializedMonoBehaviourHashSet(inventory, gameObject, OnInstantiated, CheckCanDeactivateNow);
            }
        }

        /// <summary>
        /// The pool for an archetype only creates copies of that archetype, so the cast holds;
        /// Initialize runs once per created instance.
        /// </summary>
        private void OnInstantiated(MonoBehaviour instance)
        {
            ((PCCitizenVisualInventory)instance).Initialize();
        }

        /// <summary>
        /// Returns true when the instance has no citizen, or when some other inventory in that
        /// citizen's LastActiveVisualInventories is active. It returns false when no other active
        /// view of the citizen is found, including when that list is empty.
        /// </summary>
        private bool CheckCanDeactivateNow(MonoBehaviour instance)
        {
            PCCitizenVisualInventory visualInventory = (PCCitizenVisualInventory)instance;

            if (!visualInventory.Citizen)
            {
                return true;
            }

            foreach (MonoBehaviour haveTo in visualInventory.Citizen.LastActiveVisualInventories)
            {
                // The property pattern also rejects nulls and entries of other types; the instance
                // itself is excluded so it cannot count as its own replacement.
                if (haveTo is PCCitizenVisualInventory{IsActive: true} activeVisualInventory && activeVisualInventory != visualInventory)
                {
                    return true;
                }
            }
            
            return false;
        }

        private void LateUpdate()
        {
            if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
            {
                return;
            }

            // Evaluated once per frame so every pool sees the same decision.
            bool canRefill = CheckCanRefill();
            int refillCounter = 0;
            foreach (KeyValuePair<PCCitizenVisualInventory, PCSerializedMonoBehaviourHashSet> pair in CitizenVisualInventoryHashSet)
            {
                PCSerializedMonoBehaviourHashSet hashSet = pair.Value;
                // Deactivation work runs on every pool each frame, regardless of the refill gate.
                hashSet.FinalizeDeactivateWaitingObjects();
                hashSet.ScheduleObjectsToDeactivate();
                // refillCounter counts only successful refills, so the first pool whose TryRefill
                // returns true ends refilling for this frame. For example, with three pools where
                // only the third's TryRefill succeeds, the first two are tried and the third is
                // refilled.
                if (HaveToRefillPool && canRefill && refillCounter < MaxRefillsAtOnce)
                {
                    if (hashSet.TryRefill())
                    {
                        refillCounter++;
                    }
                }
            }

            // A refill-eligible frame in which no pool refilled means none had anything to refill,
            // so refilling stops until the next pull sets the flag again.
            if (canRefill && refillCounter == 0)
            {
                HaveToRefillPool = false;
            }
        }

        /// <summary>
        /// Paused time always allows a refill; while time runs, frames on which the time manager
        /// ticked are skipped, keeping refills off tick frames.
        /// </summary>
        private bool CheckCanRefill()
        {
            if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
            {
                return false;
            }
            if (TimeManager.GetTimePaused)
            {
                return true;
            }
            
            if (TimeManager.WasTickAtCurrentFrame)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// The predicate matches elements whose Citizen is this citizen. Archetype is stamped on
        /// the result so PutBackToHashSet can find the owning pool.
        /// </summary>
        private PCCitizenVisualInventory PullOutFromHashSet(PCCitizenVisualInventory inventory, PCCitizen citizen, GameObject parentObject)
        {
            HaveToRefillPool = true;
            PCCitizenVisualInventory result = (PCCitizenVisualInventory) CitizenVisualInventoryHashSet[inventory].PullOutFromHashSet(parentObject, element => ((PCCitizenVisualInventory) element).Citizen == citizen);
            result.Archetype = inventory;
            return result;
        }

        public void PutBackToHashSet(PCCitizenVisualInventory elem)
        {
            // The pool is looked up through Archetype, which is set when the element is pulled in
            // PullOutFromHashSet.
            CitizenVisualInventoryHashSet[elem.Archetype].PutBackToHashSet(elem, PCSerializedMonoBehaviourHashSet.EPutBackDeactivationType.DeactivatePostponed);
        }
        
        public PCCitizenVisualInventory CreateCitizenView(PCCitizen citizen, GameObject parentObject)
        {
            if (!citizen)
            {
                return null;
            }

            // The candidates are the Inventories entries matching the citizen's gender, in list
            // order, so VisualModelIndex indexes this filtered list and not Inventories.
            List<PCCitizenVisualInventory> citizenVisualInventories = new List<PCCitizenVisualInventory>();
            foreach (PCCitizenVisualInventory visualInventory in Inventories)
            {
                if (visualInventory.Gender == citizen.Gender)
                {
                    citizenVisualInventories.Add(visualInventory);
                }
            }
            
            PCCitizenVisualInventory result = null;
            int visualModelIndex = citizen.VisualModelIndex;
            // An out-of-range index is logged and treated like an unset one: with three
            // candidates, index 5 becomes -1 and then a random 0, 1 or 2. With no candidates, any
            // non-negative index is logged and null is returned.
            if (visualModelIndex >= citizenVisualInventories.Count)
            {
                Debug.LogError($"{citizen} has wrong VisualModelIndex: {visualModelIndex}");
                visualModelIndex = -1;
            }

            if (citizenVisualInventories.Count > 0)
            {
                if (visualModelIndex < 0)
                {
                    // The integer Random.Range excludes its upper bound; the pick is written back
                    // to the citizen so later views reuse the same model.
                    visualModelIndex = UnityEngine.Random.Range(0, citizenVisualInventories.Count);
                    citizen.VisualModelIndex = visualModelIndex;
                }
                result = citizenVisualInventories[visualModelIndex];
            }

            if (result)
            {
                PCCitizenVisualInventory citizenView = PullOutFromHashSet(result, citizen, parentObject);
                
                citizenView.Activate(citizen);

                // Position and rotation are reset relative to the parent, and the scale becomes
                // CitizenScale on each axis.
                Transform transform = citizenView.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one*CitizenScale;
                return citizenView;
            }
            return null;
        }
    
        [Serializable] public class AnimationIdToPropNamesDictionary :SerializableDictionary<string, ListOfPropNames>{ }

        [Serializable] 
        public class ListOfPropNames
        {
            public List<string> PropNames;
        }
    }
}
