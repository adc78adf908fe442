// Stand-in for Zenject's MonoInstaller (Extenject), written for this project's stand-in engine.
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// A scene script that makes bindings; the scene context hands it its container and calls
    /// <see cref="InstallBindings"/>.
    /// </summary>
    public abstract class MonoInstaller : MonoBehaviour
    {
        internal DiContainer InstallContainer;

        protected DiContainer Container => InstallContainer;

        public abstract void InstallBindings();
    }
}
