using UnityEngine;

namespace SELDELOR.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Rotates a vector around the x-axis
        /// </summary>
        /// <param name="v">The vector to rotate on the x-axis</param>
        /// <param name="angleInRadians">An angle in Radians to rotate by</param>
        /// <returns>The rotated Vector</returns>
        public static Vector3 RotateAroundX(Vector3 v, float angleInRadians)
        {
            // Vector3 is a struct, so v is a local copy and the caller's vector is never changed.
            // Example: (0,1,0) rotated by π/2 gives about (0,0,1).
            float sina = Mathf.Sin(angleInRadians);
            float cosa = Mathf.Cos(angleInRadians);

            // The old y and z are kept because v.y is overwritten before v.z is computed.
            float y = v.y;
            float z = v.z;

            v.y = (cosa * y) - (sina * z);
            v.z = (cosa * z) + (sina * y);

            return v;
        }

        /// <summary>
        /// Rotates a vector around the y-axis
        /// </summary>
        /// <param name="v">The vector to rotate on the y-axis</param>
        /// <param name="angleInRadians">An angle in Radians to rotate by</param>
        /// <returns>The rotated Vector</returns>
        public static Vector3 RotateAroundY(Vector3 v, float angleInRadians)
        {
            // Example: (1,0,0) rotated by π/2 gives about (0,0,-1), matching Unity's left-handed y
            // rotation.
            float sina = Mathf.Sin(angleInRadians);
            float cosa = Mathf.Cos(angleInRadians);

            float x = v.x;
            float z = v.z;

            v.x = (cosa * x) + (sina * z);
            v.z = (cosa * z) - (sina * x);

            return v;
        }

        /// <summary>
        /// Rotates a vector around the z-axis
        /// </summary>
        /// <param name="v">The vector to rotate on the z-axis</param>
        /// <param name="angleInRadians">An angle in Radians to rotate by</param>
        /// <returns>The rotated Vector</returns>
        public static Vector3 RotateAroundZ(Vector3 v, float angleInRadians)
        {
            // Example: (1,0,0) rotated by π/2 gives about (0,1,0).
            float sina = Mathf.Sin(angleInRadians);
            float cosa = Mathf.Cos(angleInRadians);

            float x = v.x;
            float y = v.y;

            v.x = (cosa * x) - (sina * y);
            v.y = (cosa * y) + (sina * x);

            return v;
        }

        /// <summary>
        /// Closest point on line procedure to return the closest position on a line segment
        /// A = Origin
        /// B = Destination
        /// P = Point
        /// </summary>
        /// <param name="A">Starting position of the line</param>
        /// <param name="B">Ending position of the line</param>
        /// <param name="P">The Position</param>
        /// <param name="clampVal">Not used; the t value is not clamped.</param>
        /// <param name="t">Returns the value along with line where the point is nearest too</param>
        /// <returns>The closest position on the line from the position (P).</returns>
        public static Vector3 ClosestPointOnLine(Vector3 A, Vector3 B, Vector3 P, bool clampVal, out float t)
        {
            Vector3 AP = P - A;       //Vector from A to P
            Vector3 AB = B - A;       //Vector from A to B  

            // t is the projection of AP onto AB divided by AB's squared length. Example:
            // A=(0,0,0), B=(10,0,0), P=(5,3,0) gives t=0.5 and (5,0,0). P=(15,0,0) gives t=1.5,
            // past B, because t is not clamped. When A equals B this is 0/0, so t and the result
            // are NaN.
            t = Vector3.Dot(AB, AP) / AB.sqrMagnitude;

            //Add the distance to A, moving towards B
            Vector3 Closest = A + (AB * t);

            return Closest;
        }

        /// <summary>
        /// Find the 't2' for intersecting lines excluding the 'y' component of Vectors.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static bool FindIntersectionTForLinesExcludingY(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, out float t1, out float t2)
        {
            // x and z become the 2D x and y, so height is ignored and the t values apply along the
            // full 3D segments.
            return FindIntersectionTForLines2D(new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z), new Vector2(p3.x, p3.z), new Vector2(p4.x, p4.z), out t1, out t2);
        }

        /// <summary>
        /// Finds the intersection for two 2D lines and returns their 't' value along the lines.
        /// </summary>
        /// <param name="p1">Start of line 1</param>
        /// <param name="p2">End of line 1</param>
        /// <param name="p3">Start of line 2</param>
        /// <param name="p4">End of line 2</param>
        /// <param name="t1">Value along line 1 of the position</param>
        /// <param name="t2">Value along line 2 of the position</param>
        /// <returns></returns>
        public static bool FindIntersectionTForLines2D(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out float t1, out float t2)
        {
            // Lines are treated as infinite. The method returns true even when a t is outside 0 to
            // 1, so callers must range-check the t values for segments.
            float dAx = p2.x - p1.x;
            float dAy = p2.y - p1.y;

            float dBx = p4.x - p3.x;
            float dBy = p4.y - p3.y;

            // Zero for parallel or degenerate lines.
            float denominator = (dAy * dBx) - (dAx * dBy);

            // Example: (0,0)-(2,0) against (1,-1)-(1,1) gives denominator -4, t1=0.5 and t2=0.5,
            // which is the point (1,0).
            t1 = ((p1.x - p3.x) * dBy + (p3.y - p1.y) * dBx) / denominator;
            if (float.IsInfinity(t1) || float.IsNaN(t1))
            {
                // A zero denominator gives an infinite or NaN t1. Both outs then hold that value
                // and false is returned.
                t2 = t1;
                return false;
            }

            // -denominator is used because this cross product is taken with the operands in the
            // opposite order.
            t2 = ((p3.x - p1.x) * dAy + (p1.y - p3.y) * dAx) / -denominator;

            return true;
        }

        /// <summary>
        /// Find the position between two points given a 't' from 0-1.
        /// </summary>
        /// <param name="p1">Position to lerping from.</param>
        /// <param name="p2">Position to lerping to.</param>
        /// <param name="t">Should be 0f - 1.0f</param>
        /// <returns></returns>
        public static Vector3 GetPositionOnLineForT(Vector3 p1, Vector3 p2, float t)
        {
            // t is not clamped. 0 gives p1, 1 gives p2, and values outside that extrapolate.
            Vector3 direction = p2 - p1;
            return p1 + (t * direction);
        }

        /// <summary>
        /// Seconds to Hours Min Secs.
        /// </summary>
        /// <param name="totalSeconds">Total Seconds.</param>
        /// <param name="hours">Hours calculated.</param>
        /// <param name="minutes">Minutes caluslated.</param>
        /// <param name="seconds">Seconds calculted.</param>
        public static void GetSecondsAsHoursMinsSecs(int totalSeconds, out int hours, out int minutes, out int seconds)
        {
            // Example: 3725 gives 1 hour, 2 minutes, 5 seconds. A negative input skips both loops
            // and comes back as negative seconds.
            hours = 0;
            minutes = 0;
            // Subtracts one unit per pass, so the loop count grows with the input.
            while (totalSeconds >= 60)
            {
                minutes++;
                totalSeconds -= 60;
            }

            while (minutes >= 60)
            {
                hours++;
                minutes -= 60;
            }

            seconds = totalSeconds;
        }
    }
}
