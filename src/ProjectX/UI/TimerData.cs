/*
 * Holds an editor-created asset whose only data is an array of TimerInfo entries.
 */
using UnityEngine;

namespace ProjectX.UI
{
    [CreateAssetMenu(fileName = "TimerData", menuName = "ProjectX/Frontend/TimerData", order = 1)]
    public class TimerData : ScriptableObject
    {
        public TimerInfo[] timerInfo;
    }
}
