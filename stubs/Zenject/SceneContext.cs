// Stand-in for Zenject's SceneContext (Extenject), written for this project's stand-in engine.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// The scene's container. <see cref="Run"/>, called by the host once the scene is built, lets the
    /// installers bind, injects every MonoBehaviour of the scene, then creates the NonLazy bindings.
    /// </summary>
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new List<ScriptableObjectInstaller>();

        private readonly DiContainer OwnContainer = new DiContainer();
        private bool HasRun;

        public DiContainer Container => OwnContainer;

        /// <summary>
        /// Installs the installer assets, then the mono installers, in list order; queues every
        /// MonoBehaviour of the scene, inactive ones included, children before their parents, and
        /// injects them; then resolves the NonLazy bindings.
        /// </summary>
        public void Run()
        {
            if (HasRun)
            {
                throw new ZenjectException("The scene context has already run.");
            }
            HasRun = true;
            foreach (var installer in ScriptableObjectInstallers)
            {
                if (installer == null)
                {
                    throw new ZenjectException($"The scene context '{name}' has an empty entry in ScriptableObjectInstallers.");
                }
                installer.InstallContainer = OwnContainer;
                installer.InstallBindings();
            }
            foreach (var installer in Installers)
            {
                if (installer == null)
                {
                    throw new ZenjectException($"The scene context '{name}' has an empty entry in Installers.");
                }
                installer.InstallContainer = OwnContainer;
                installer.InstallBindings();
            }
            var roots = new List<GameObject>();
            foreach (MonoBehaviour behaviour in FindObjectsOfType(typeof(MonoBehaviour), true))
            {
                var root = behaviour.transform.root.gameObject;
                if (!roots.Contains(root))
                {
                    roots.Add(root);
                }
            }
            foreach (var root in roots)
            {
                foreach (var behaviour in DiContainer.BehavioursOf(root))
                {
                    OwnContainer.QueueForInject(behaviour);
                }
            }
            OwnContainer.ResolveRoots();
        }
    }
}
