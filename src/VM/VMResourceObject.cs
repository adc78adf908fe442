using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VM
{
    /// <summary>
    /// An asset in a Resources folder, loaded while someone uses it: each user loads it under its
    /// own name and releases it, and the asset is unloaded when the last user has released it.
    /// </summary>
    [Serializable]
    public class VMResourceObject
    {
        private const string ResourcesFolder = "Resources/";

        [SerializeField] private string ResourcePath;

        [NonSerialized] private Object LoadedObject;
        [NonSerialized] private HashSet<object> Users = new HashSet<object>();

        /// <summary>
        /// For the serializers, which fill in the path themselves.
        /// </summary>
        private VMResourceObject()
        {
        }

        /// <summary>
        /// The path may be the asset's project path; what follows its Resources folder, without
        /// the extension, is the name it is loaded by.
        /// </summary>
        public VMResourceObject(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        private string ResourceName
        {
            get
            {
                int folder = ResourcePath.LastIndexOf(ResourcesFolder, StringComparison.Ordinal);
                var name = folder >= 0 ? ResourcePath.Substring(folder + ResourcesFolder.Length) : ResourcePath;
                return Path.ChangeExtension(name, null);
            }
        }

        public void LoadItem<T>(object user) where T : Object
        {
            Users ??= new HashSet<object>();
            Users.Add(user);
            if (!LoadedObject)
            {
                LoadedObject = Resources.Load<T>(ResourceName);
            }
        }

        public T GetLoadedObject<T>() where T : Object
        {
            return LoadedObject as T;
        }

        public void ReleaseItem(object user)
        {
            if (Users == null || !Users.Remove(user) || Users.Count > 0)
            {
                return;
            }
            if (LoadedObject)
            {
                Resources.UnloadAsset(LoadedObject);
            }
            LoadedObject = null;
        }
    }
}
