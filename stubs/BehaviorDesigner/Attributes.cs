// Stand-in for Behavior Designer's task attributes (TaskCategory, TaskDescription, TaskIcon, RequiredField, Tooltip), so the game's tasks compile outside the engine.
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskCategoryAttribute : Attribute
    {
        public readonly string Category;
        public TaskCategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskDescriptionAttribute : Attribute
    {
        public readonly string Description;
        public TaskDescriptionAttribute(string description) { Description = description; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskIconAttribute : Attribute
    {
        public readonly string IconPath;
        public TaskIconAttribute(string iconPath) { IconPath = iconPath; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TooltipAttribute : Attribute
    {
        public readonly string Tooltip;
        public TooltipAttribute(string tooltip) { Tooltip = tooltip; }
    }
}
