using System.Reflection;
using UnityEngine;

namespace VM.MVVM
{
    /// <summary>
    /// Shows a colour of the view model in a view component's colour property (a graphic's colour).
    /// </summary>
    public class MVVMBindColor : MVVMBindViewProperty
    {
        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => propertyInfo.PropertyType == typeof(Color);
    }
}
