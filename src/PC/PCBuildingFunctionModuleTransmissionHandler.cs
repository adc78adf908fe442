/*
 * Sets a radio mast's module status on every tick: Transmitting while the root function's
 * workforce has at least one citizen working, Idle otherwise. Each status change is announced
 * through EventTransmissionStateChanged.
 */
using System;
using PC.Citizens;

namespace PC
{
    /// <summary>
    /// The transmitting of a radio mast: it transmits while its operators work.
    /// </summary>
    public class PCBuildingFunctionModuleTransmissionHandler : PCBuildingFunctionModuleAbstract
    {
        public enum TransmissionStatus
        {
            Idle,
            Transmitting
        }

        public event Action EventTransmissionStateChanged;

        /// <summary>
        /// Null when the root function is not one with workforces, so the tick treats the mast as
        /// Idle.
        /// </summary>
        public PCCitizenWorkforce GetWorkforce() => (RootFunction as PCBuildingFunctionWithWorkforces)?.Workforce;

        public override void OnTick()
        {
            var workforce = GetWorkforce();
            SetModuleStatus((int)(workforce && workforce.GetWorkingWorkforceCount() > 0 ? TransmissionStatus.Transmitting : TransmissionStatus.Idle));
        }

        protected override void OnModuleStatusChanged() => EventTransmissionStateChanged?.Invoke();
    }
}
