/*
 * Keeps a registry of named round-robin frame counters, each driven by a coroutine running on this
 * manager. CreateTimeSlice registers a name with a cycle length, GetTimeSliceFrameToUse hands out
 * slot numbers in turn, and CurrentTimeSliceFrame reports which slot the per-frame counter is on;
 * StopTimeSlice ends the coroutine and frees the name. Unknown names log an error and return 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELDELOR.Utils
{
    /// <summary>
    /// See documentation from AI Expert Book.
    /// Consider a situation where ten enemies need to sense the presence of the player, the situation from
    /// Chapter 2 Movement: Perception - Senses and Theory of Mind.
    /// </summary>
    public class TimeSliceManager : Singleton<TimeSliceManager>
    {
        /// <summary>
        /// This will maintain a register of time slice allocators.
        /// </summary>
        Dictionary<string, TimeSliceAllocator> activeTimeslices = new Dictionary<string, TimeSliceAllocator>();

        public TimeSliceManager()
        {

        }

        public bool DoesTimeSliceExist(string timeSliceName)
        {
            return activeTimeslices.ContainsKey(timeSliceName);
        }

        /// <summary>
        /// A duplicate name logs an error and keeps the existing allocator with its original frame
        /// count.
        /// </summary>
        public void CreateTimeSlice(string timeSliceName, int frames = 2)
        {
            if (!DoesTimeSliceExist(timeSliceName))
                activeTimeslices.Add(timeSliceName, new TimeSliceAllocator(frames));
            else
                Debug.LogErrorFormat("TimeSliceManager::CreateTimeSlice - A timeslice already exists with the name {0}.", timeSliceName);
        }

        public void StopTimeSlice(string timeSliceName)
        {
            TimeSliceAllocator timeSlice;
            if (activeTimeslices.TryGetValue(timeSliceName, out timeSlice))
            {
                timeSlice.StopUpdating();
                // Removing the entry lets the same name be created again later with a new frame
                // count.
                activeTimeslices.Remove(timeSliceName);
            }
            else
            {
                Debug.LogErrorFormat("TimeSliceManager::StopTimeSlice - No active time slice called {0} exists.", timeSliceName);
            }
        }

        public int GetTimeSliceFrameToUse(string timeSliceName)
        {
            TimeSliceAllocator timeSlice;
            if (activeTimeslices.TryGetValue(timeSliceName, out timeSlice))
            {
                return timeSlice.GetTimeSliceFrame();
            }

            // The fallback 0 is also a valid slot, so a misspelled name shows only in the error
            // log.
            Debug.LogErrorFormat("TimeSliceManager::GetTimeSliceToUse - No active time slice called {0} exists.", timeSliceName);
            return 0;
        }

        public int CurrentTimeSliceFrame(string timeSliceName)
        {
            TimeSliceAllocator timeSlice;
            if (activeTimeslices.TryGetValue(timeSliceName, out timeSlice))
                return timeSlice.CurrentFrame;

            Debug.LogErrorFormat("TimeSliceManager::CurrentTimeSlice - No active time slice called {0} exists.", timeSliceName);
            return 0;
        }

        /// <summary>
        /// Holds two independent counters over 0..maxFrame: currentFrame advances once per frame,
        /// and frameAllocation advances once per allocation request.
        /// </summary>
        private class TimeSliceAllocator
        {
            int maxFrame = 1;
            int frameAllocation;
            int currentFrame;

            Coroutine updateCR;

            public int CurrentFrame { get { return currentFrame; } }

            public TimeSliceAllocator(int frames)
            {
                if (frames < 2)
                {
                    Debug.LogErrorFormat("TimeSliceAllocator - Cannot be created with frames set to {0}, will default to 2.", frames);
                    frames = 2;
                }

                // Slots run from 0 to frames - 1; for frames = 3, maxFrame is 2 and both counters
                // cycle through 0, 1, 2.
                maxFrame = frames - 1;

                // If no manager instance exists, the coroutine never starts and currentFrame stays
                // 0 for good.
                if (TimeSliceManager.Instance != null)
                    updateCR = TimeSliceManager.Instance.StartCoroutine(UpdateTimeSlice());
            }

            IEnumerator UpdateTimeSlice()
            {
                while (true)
                {
                    // Yielding first defers the increment to the next frame, so currentFrame is 0
                    // during the frame that created the slice.
                    yield return null;

                    currentFrame++;

                    /// Keep incrementing up until we reach the max frame.
                    if (currentFrame > maxFrame)
                        currentFrame = 0;
                }
            }

            public void StopUpdating()
            {
                if (updateCR != null)
                {
                    TimeSliceManager.Instance.StopCoroutine(updateCR);
                    updateCR = null;
                }
            }

            public int GetTimeSliceFrame()
            {
                // Incrementing before returning means the first caller gets slot 1: with maxFrame
                // 2, successive calls return 1, 2, 0, 1 and so on.
                frameAllocation++;

                if (frameAllocation > maxFrame)
                    frameAllocation = 0;

                return frameAllocation;
            }
        }
    }
}
