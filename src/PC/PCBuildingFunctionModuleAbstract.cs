using System;
using VM;

namespace PC
{
    /// <summary>
    /// A part of a building function (its production cycle, its storage, its residents...),
    /// with a status the views follow; raises an event when the status changes.
    /// </summary>
    public class PCBuildingFunctionModuleAbstract : VMSerializableScriptableObject
    {
        public PCBuildingFunctionAbstract RootFunction { get; private set; }

        /// <summary>
        /// The module's status, as the number of its kind's status enum.
        /// </summary>
        public int CurrentModuleStatus { get; private set; }

        public event Action<PCBuildingFunctionModuleAbstract> EventNonSerializedModuleStatusChanged;

        public void SetRootFunction(PCBuildingFunctionAbstract rootFunction) => RootFunction = rootFunction;

        protected void SetModuleStatus(int status)
        {
            if (CurrentModuleStatus == status)
            {
                return;
            }
            CurrentModuleStatus = status;
            OnModuleStatusChanged();
            EventNonSerializedModuleStatusChanged?.Invoke(this);
        }

        protected virtual void OnModuleStatusChanged()
        {
        }

        /// <summary>
        /// A tick of work of the function it belongs to.
        /// </summary>
        public virtual void OnTick()
        {
        }
    }
}
