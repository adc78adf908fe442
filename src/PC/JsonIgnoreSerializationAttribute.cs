using System;

namespace PC
{
    /// <summary>
    /// Marks a member or class the game's save leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class JsonIgnoreSerializationAttribute : Attribute
    {
    }
}
