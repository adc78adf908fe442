using System;

namespace PC
{
    /// <summary>
    /// Marks a class whose objects the game's save leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class JsonIgnoreClassSerializationAttribute : Attribute
    {
    }
}
