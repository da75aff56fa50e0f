/*
 * Inspector-set entry telling a timer element to broadcast one network message once the matching
 * timer's remaining seconds fall to callAtTimeLeft.
 */
using System;
using UnityEngine;

namespace ProjectX.UI
{
    [Serializable]
    public class TimerCallEvent
    {
        public TimerInfo.TimerID timerID;
        public float callAtTimeLeft;
        public UITimerCallEvents networkMsgType;
        public bool playTickSound;

        // Do not set below
        [HideInInspector] public bool beingUsed = false;
        [HideInInspector] public bool hasBeenCalled = false;
    }
}
