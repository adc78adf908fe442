using System.Linq;
using PC.ContentLock;
using PC.Laws;
using PC.TechTree;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels.Building
{
    /// <summary>
    /// View model of a building's modes: which of them are still locked, and by which tech tree
    /// perk or law.
    /// </summary>
    public class PCBuildingModesViewModel : MVVMGenericDefaultViewModel<PCBuilding>
    {
        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private PCLawManager LawManager;
        [Inject] private PCContentLockManager ContentLockManager;

        public bool IsLawTreeUnlocked => ContentLockManager != null && !ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.LawTree);

        /// <summary>
        /// Finds the mode by its id or its name in the current language. A mode is locked while
        /// the perk it needs is not researched, or the law of that id is not in force; the perk or
        /// law is given back.
        /// </summary>
        public bool IsModeLocked(string modeName, out PCTechTreePerk techTreePerk, out PCLaw law)
        {
            techTreePerk = null;
            law = null;
            var mode = Model
                ? Model.Functions.Select(function => function.RelatedBuildingMode)
                    .FirstOrDefault(m => m && (m.GetId() == modeName || m.GetId().GetTranslationFromId() == modeName))
                : null;
            var lockId = mode ? mode.Data.LockingPerk : null;
            if (string.IsNullOrEmpty(lockId))
            {
                return false;
            }
            if (TechTreeManager && TechTreeManager.GetPerkById(lockId) is PCTechTreePerk perk)
            {
                techTreePerk = perk.IsLocked() ? perk : null;
                return techTreePerk;
            }
            if (LawManager && LawManager.TryGetLawById(lockId, out var lockingLaw) && !lockingLaw.IsLawInForce)
            {
                law = lockingLaw;
                return true;
            }
            return false;
        }
    }
}
