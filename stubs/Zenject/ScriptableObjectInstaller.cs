// Stand-in for Zenject's ScriptableObjectInstaller and ScriptableObjectInstaller<TDerived>
// (Extenject), written for this project's stand-in engine.
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// An asset that makes bindings; the scene context hands it its container and calls
    /// <see cref="InstallBindings"/> before the scene's mono installers.
    /// </summary>
    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        internal DiContainer InstallContainer;

        protected DiContainer Container => InstallContainer;

        public abstract void InstallBindings();
    }

    /// <summary>
    /// The base that installer assets derive from, naming their own type.
    /// </summary>
    public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}
