// Stand-in for the parts of Behavior Designer the game names besides its core: the FloatComparison task (for its Operation enum), the Third Person Controller integration's AbilityDrawer attribute, and namespaces the game imports without using a type from them.
namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    /// <summary>Compares float1 with float2 using the chosen operation.</summary>
    [TaskCategory("Basic/Math")]
    [TaskDescription("Performs comparison between two floats: less than, less than or equal to, equal to, not equal to, greater than or equal to, or greater than.")]
    public class FloatComparison : Conditional
    {
        public enum Operation { LessThan, LessThanOrEqualTo, EqualTo, NotEqualTo, GreaterThanOrEqualTo, GreaterThan }

        public Operation operation;
        public SharedFloat float1;
        public SharedFloat float2;

        public override TaskStatus OnUpdate()
        {
            float a = float1.Value, b = float2.Value;
            bool r;
            switch (operation)
            {
                case Operation.LessThan: r = a < b; break;
                case Operation.LessThanOrEqualTo: r = a <= b; break;
                case Operation.EqualTo: r = a == b; break;
                case Operation.NotEqualTo: r = a != b; break;
                case Operation.GreaterThanOrEqualTo: r = a >= b; break;
                default: r = a > b; break;
            }
            return r ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}

// The game's utility-sync scripts import these task namespaces without using a type from them; an internal marker
// makes the namespaces exist.
namespace BehaviorDesigner.Runtime.Tasks.Unity.UnityVector3 { internal static class NamespaceMarker { } }
namespace BehaviorDesigner.Runtime.Tasks.Unity.UnityLayerMask { internal static class NamespaceMarker { } }

// Four utility calculators alias `Math = BehaviorDesigner.Runtime.Tasks.Movement.Math` without using it; the marker makes the name exist.
namespace BehaviorDesigner.Runtime.Tasks.Movement.Math { internal static class NamespaceMarker { } }

namespace BehaviorDesigner.Runtime.Tasks.ThirdPersonController
{
    /// <summary>Shows a string field as a list of the character's abilities in the editor (the Third Person Controller integration).</summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class AbilityDrawerAttribute : System.Attribute { }
}
