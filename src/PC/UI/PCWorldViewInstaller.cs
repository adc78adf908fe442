/*
 * A Zenject installer asset, created from the asset menu, that passes its two assigned defaults
 * assets to QueueInstance when bindings are installed. Both fields must be assigned on the asset
 * for those instances to be queued.
 */
using UnityEngine;
using Zenject;
using VM;
using PC;
using Debug = UnityEngine.Debug;

namespace PC.UI
{
    [CreateAssetMenu(fileName = "PCWorldViewInstaller", menuName = "PCUI/Installers/World View Installer")]
    public class PCWorldViewInstaller : VMObservableScriptableObjectInstaller<PCWorldViewInstaller>
    {
        #region Data
        
        public PCBillboardDefaultsAsset Billboard;
        public PCDepositDefaultsAsset Deposit;
        #endregion

        #region Installer Interface

        public override void InstallBindings()
        {
            //existing instances
            QueueInstance(Billboard);
            QueueInstance(Deposit);
        }
        #endregion
    }
}
