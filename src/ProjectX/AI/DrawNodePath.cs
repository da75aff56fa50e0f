/*
 * Holds the settings for a debug line through a list of node positions, along with its duration,
 * colour and depth-test option, and restores their defaults on reset.
 */
#pragma warning disable 0219, 0414

namespace ProjectX.AI {
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SharedColor = BehaviorDesigner.Runtime.SharedColor;
using SharedFloat = BehaviorDesigner.Runtime.SharedFloat;
using SharedVector3 = BehaviorDesigner.Runtime.SharedVector3;
using SharedBool = BehaviorDesigner.Runtime.SharedBool;

using Component = UnityEngine.Component;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;


    [TaskCategory("EMS/Debug")]
    [TaskDescription("Draws a debug line between nodes")]
    public class DrawNodePath : Action
    {
        [Tooltip("The start position")]
        public SharedVector3[] nodes;
        [Tooltip("Duration the line will be visible for in seconds.\nDefault: 0 means 1 frame.")]
        public SharedFloat duration;
        [Tooltip("The color")]
        public SharedColor color = Color.white;
        [Tooltip("Whether the line should show through world geometry.")]
        public SharedBool depthTest = true;

        public override void OnReset()
        {
            // Each element is replaced with a new SharedVector3 made from Vector3.zero rather than
            // having its value zeroed, and the array keeps its length.
            for (int i = 0; i < nodes.Length; ++i)
            {
                nodes[i] = Vector3.zero;
            }
            color = Color.white;
            duration = 0.0f;
            // A duration of 0 and a depthTest of true are the defaults; colour goes back to white.
            depthTest = true;
        }
    }
}
