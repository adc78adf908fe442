using System;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;

namespace VM.MVVM
{
    /// <summary>
    /// A binding: shows one [MVVMBiding] property of a view model on its object. While enabled it
    /// reads the property whenever the view model tells that it changed; a view model that is not an
    /// <see cref="MVVMViewModel"/> is read when the binding is enabled.
    /// </summary>
    public abstract class MVVMBindAbstract : MonoBehaviour
    {
        [SerializeField] private Component ViewModelComponent;
        [SerializeField] private string ViewModelProperty;

        protected Component ViewModel => ViewModelComponent;
        protected PropertyInfo ViewModelPropertyInfo { get; private set; }

        /// <summary>
        /// Whether a property's type suits this binding.
        /// </summary>
        protected abstract bool CheckPropertyCondition(PropertyInfo propertyInfo);

        /// <summary>
        /// Shows the current value of the property.
        /// </summary>
        protected abstract void OnViewModelChanged();

        /// <summary>
        /// Checks the chosen view model and property name: a bound property of a type that suits
        /// this binding. On failure it gives the message and its kind.
        /// </summary>
        protected virtual bool ValidateViewModelProperty(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType)
        {
            var property = FindBoundProperty(tuple.Item1, tuple.Item2);
            if (property == null)
            {
                errorMessage = $"'{tuple.Item1}' has no [MVVMBiding] property '{tuple.Item2}'.";
                messageType = InfoMessageType.Error;
                return false;
            }
            if (!CheckPropertyCondition(property))
            {
                errorMessage = $"Property '{tuple.Item2}' of type {property.PropertyType.Name} can't be shown by {GetType().Name}.";
                messageType = InfoMessageType.Error;
                return false;
            }
            return true;
        }

        protected virtual void OnEnable()
        {
            string errorMessage = null;
            InfoMessageType? messageType = null;
            if (!ViewModelComponent)
            {
                Debug.LogError($"{name}: {GetType().Name} has no view model.", this);
                return;
            }
            ViewModelPropertyInfo = FindBoundProperty(ViewModelComponent, ViewModelProperty);
            if (ViewModelPropertyInfo == null || !CheckPropertyCondition(ViewModelPropertyInfo)
                || !ValidateViewModelProperty(Tuple.Create(ViewModelComponent, ViewModelProperty), ref errorMessage, ref messageType))
            {
                Debug.LogError($"{name}: {errorMessage ?? $"'{ViewModelComponent}' has no usable [MVVMBiding] property '{ViewModelProperty}'."}", this);
                ViewModelPropertyInfo = null;
                return;
            }
            if (ViewModelComponent is MVVMViewModel viewModel)
            {
                viewModel.EventViewModelChanged += OnViewModelChanged;
                viewModel.EventPropertyChanged += OnPropertyChanged;
                if (viewModel.IsSet)
                {
                    OnViewModelChanged();
                }
            }
            else
            {
                OnViewModelChanged();
            }
        }

        protected virtual void OnDisable()
        {
            if (ViewModelComponent is MVVMViewModel viewModel)
            {
                viewModel.EventViewModelChanged -= OnViewModelChanged;
                viewModel.EventPropertyChanged -= OnPropertyChanged;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (ViewModelPropertyInfo != null && propertyName == ViewModelPropertyInfo.Name)
            {
                OnViewModelChanged();
            }
        }

        private static PropertyInfo FindBoundProperty(Component viewModel, string propertyName)
        {
            if (!viewModel || string.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            return viewModel.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(p => p.Name == propertyName && p.CanRead && p.IsDefined(typeof(MVVMBidingAttribute), true));
        }
    }
}
