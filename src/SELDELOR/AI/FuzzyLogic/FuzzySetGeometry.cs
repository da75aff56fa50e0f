namespace SELDELOR.AI.FuzzyLogic
{
    using System.Collections.Generic;
    using UnityEngine;

    public partial class FuzzySet
    {
        /// <summary>
        /// Intersection of the segments p1-p2 and p3-p4, end points included. Parallel segments
        /// (including overlapping collinear ones) have no single intersection and give false.
        /// </summary>
        public static bool FindIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection)
        {
            intersection = Vector2.zero;

            // p1 + t * r = p3 + u * s
            double rx = (double)p2.x - p1.x;
            double ry = (double)p2.y - p1.y;
            double sx = (double)p4.x - p3.x;
            double sy = (double)p4.y - p3.y;

            double denominator = rx * sy - ry * sx;
            if (denominator == 0.0)
            {
                return false;
            }

            double qx = (double)p3.x - p1.x;
            double qy = (double)p3.y - p1.y;

            double t = (qx * sy - qy * sx) / denominator;
            double u = (qx * ry - qy * rx) / denominator;

            if (t < 0.0 || t > 1.0 || u < 0.0 || u > 1.0)
            {
                return false;
            }

            intersection = new Vector2((float)(p1.x + t * rx), (float)(p1.y + t * ry));
            return true;
        }

        /// <summary>
        /// Centroid and area of the polygon made by the set's vertices, closed from the last vertex
        /// back to the first. The area is always positive, whichever way round the vertices go.
        /// With fewer than 3 vertices or no area, the area is 0 and the centroid is the vertices'
        /// average (zero when there are none).
        /// </summary>
        public void FindCentroidAndArea(out Vector2 centroid, out float area)
        {
            centroid = Vector2.zero;
            area = 0.0f;

            List<Vector2> points = this.polygonVertices;
            if (points == null || points.Count == 0)
            {
                return;
            }

            double doubleArea = 0.0;
            double centroidX = 0.0;
            double centroidY = 0.0;

            for (int i = 0; i < points.Count; i++)
            {
                Vector2 current = points[i];
                Vector2 next = points[(i + 1) % points.Count];

                double cross = (double)current.x * next.y - (double)next.x * current.y;
                doubleArea += cross;
                centroidX += ((double)current.x + next.x) * cross;
                centroidY += ((double)current.y + next.y) * cross;
            }

            if (points.Count < 3 || doubleArea == 0.0)
            {
                double sumX = 0.0;
                double sumY = 0.0;
                for (int i = 0; i < points.Count; i++)
                {
                    sumX += points[i].x;
                    sumY += points[i].y;
                }
                centroid = new Vector2((float)(sumX / points.Count), (float)(sumY / points.Count));
                return;
            }

            // Cx = sum((xi + xi+1) * cross) / (6A), with A = sum(cross) / 2 signed, so the signs cancel.
            centroid = new Vector2((float)(centroidX / (3.0 * doubleArea)), (float)(centroidY / (3.0 * doubleArea)));
            area = (float)System.Math.Abs(doubleArea / 2.0);
        }
    }
}
