using System;
using UnityEngine;

namespace VM.MVVM
{
    /// <summary>
    /// A view model: a component whose [MVVMBiding] properties bindings show. It tells its bindings
    /// when all its values changed (<see cref="Refresh"/>) or one of them did
    /// (<see cref="NotifyPropertyChanged"/>).
    /// </summary>
    public abstract class MVVMViewModel : MonoBehaviour
    {
        /// <summary>
        /// Raised when the view model was set or refreshed.
        /// </summary>
        public event Action EventViewModelChanged;

        /// <summary>
        /// Raised with the name of a property whose value changed.
        /// </summary>
        public event Action<string> EventPropertyChanged;

        /// <summary>
        /// Whether the view model has been given its values yet.
        /// </summary>
        public bool IsSet { get; protected set; }

        /// <summary>
        /// Has every binding read its property again.
        /// </summary>
        public void Refresh()
        {
            EventViewModelChanged?.Invoke();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            EventPropertyChanged?.Invoke(propertyName);
        }

        /// <summary>
        /// Sets the model from a value of unknown type, as a collection binding hands its items.
        /// </summary>
        public abstract void SetModel(object model);
    }
}
