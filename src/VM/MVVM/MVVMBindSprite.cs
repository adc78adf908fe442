using System.Reflection;
using UnityEngine;

namespace VM.MVVM
{
    /// <summary>
    /// Shows a sprite of the view model in a view component's sprite property (an image's sprite).
    /// </summary>
    public class MVVMBindSprite : MVVMBindViewProperty
    {
        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => typeof(Sprite).IsAssignableFrom(propertyInfo.PropertyType);
    }
}
