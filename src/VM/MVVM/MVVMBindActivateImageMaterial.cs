/*
 * Sets MaterialEffect on Target while the bound boolean is true and clears the material when it is
 * false. Nothing happens without a Target.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace VM.MVVM
{
    public class MVVMBindActivateImageMaterial : MVVMBindAbstract
    {
        [SerializeField] private Image Target;
        [SerializeField] private Material MaterialEffect;

        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => propertyInfo.PropertyType == typeof(bool);

        protected override void OnViewModelChanged()
        {
            if (Target != null)
                Target.material = (bool) ViewModelPropertyInfo.GetValue(ViewModel) ? MaterialEffect : null;
        }
    }
}
