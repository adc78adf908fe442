/*
 * Represents one point of interest tied to a derelict module. Create builds it in the suspicious
 * state, records its asset and module, and links the module back to it. After that, SetState is
 * the only way the state changes, and it tells listeners of each real change.
 */
using System;
using VM;

namespace PC.Buildings
{
    /// <summary>
    /// A point of interest hidden in a derelict module: suspicious until found.
    /// </summary>
    public class PCPointOfInterestInstance : VMSerializableScriptableObject
    {
        public enum State
        {
            Hidden,
            Suspicious,
            Found
        }

        /// <summary>
        /// The point's kind from data/.
        /// </summary>
        public class InstanceData
        {
            public PCPointOfInterestAsset Asset;
        }

        public InstanceData Data { get; private set; }
        public State CurrentState { get; private set; }
        public PCBuildingDerelictModule RelatedDerelictModule { get; private set; }

        public event Action EventNonSerializedChangedState;

        public static PCPointOfInterestInstance Create(PCPointOfInterestAsset asset, PCBuildingDerelictModule module)
        {
            var point = CreateInstance<PCPointOfInterestInstance>();
            point.name = asset.name;
            point.Data = new InstanceData { Asset = asset };
            point.RelatedDerelictModule = module;
            point.CurrentState = State.Suspicious;
            // The back-link is set only when a module is given, so a point can exist without one.
            if (module)
            {
                module.PointOfInterestInstance = point;
            }
            return point;
        }

        public void SetState(State state)
        {
            // Setting the current state again raises no event.
            if (CurrentState == state)
            {
                return;
            }
            CurrentState = state;
            EventNonSerializedChangedState?.Invoke();
        }
    }
}
