using Zenject;

namespace PC
{
    /// <summary>
    /// Binds the game's start: the tuning values, the game manager, the time manager and the game controller.
    /// </summary>
    public class PCGameInstaller : MonoInstaller
    {
        public PCDefaults Defaults;

        public override void InstallBindings()
        {
            Container.Bind<PCDefaults>().FromInstance(Defaults).AsSingle();
            Container.BindInterfacesAndSelfTo<PCGameManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<PCTimeManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<PCGameController>().FromComponentInHierarchy().AsSingle();
            Container.BindInterfacesAndSelfTo<PCInput.PCInputManager>().FromComponentInHierarchy().AsSingle();
        }
    }
}
