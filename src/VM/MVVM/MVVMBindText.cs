using System.Reflection;

namespace VM.MVVM
{
    /// <summary>
    /// Shows a text of the view model in a view component's text property (a label's text).
    /// </summary>
    public class MVVMBindText : MVVMBindViewProperty
    {
        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => propertyInfo.PropertyType == typeof(string);
    }
}
