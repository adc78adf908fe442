// Stand-ins for the Odin Inspector attributes (Sirenix) that the scripts carry, written for this
// project's stand-in engine. They only arrange fields in the editor's inspector.
using System;

namespace Sirenix.OdinInspector
{
    public enum InfoMessageType
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Puts the member in a foldable group of the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class FoldoutGroupAttribute : Attribute
    {
        public readonly string GroupName;
        public readonly bool Expanded;

        public FoldoutGroupAttribute(string groupName, bool expanded = false)
        {
            GroupName = groupName;
            Expanded = expanded;
        }
    }

    /// <summary>
    /// Shows the member only while the condition (a member name or an @ expression) holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public readonly string Condition;
        public readonly bool Animate;

        public ShowIfAttribute(string condition, bool animate = true)
        {
            Condition = condition;
            Animate = animate;
        }
    }

    /// <summary>
    /// Flags the member in the inspector while it holds no value.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// Adds a search field over the member's collection in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SearchableAttribute : Attribute
    {
    }

    /// <summary>
    /// How the inspector draws a list.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ListDrawerSettingsAttribute : Attribute
    {
        public bool ShowFoldout { get; set; } = true;

        public bool DraggableItems { get; set; } = true;

        public bool HideAddButton { get; set; }

        public bool HideRemoveButton { get; set; }

        public bool ShowPaging { get; set; } = true;

        public int NumberOfItemsPerPage { get; set; }

        public bool Expanded { get; set; }

        public bool ShowFolds { get; set; } = true;
    }
}
