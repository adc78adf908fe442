using System;

namespace VM.MVVM
{
    /// <summary>
    /// Marks a property that bindings may show (see <see cref="MVVMBindAbstract"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MVVMBidingAttribute : Attribute
    {
    }
}
