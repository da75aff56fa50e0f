/*
 * Implements fuzzy-logic building blocks. A FuzzySet holds up to four x breakpoints and turns a
 * crisp input into a membership degree shaped as a triangle, trapezoid, rising ramp or falling
 * ramp. A FuzzyVariable clamps one crisp value to its range and evaluates it against named sets,
 * and a FuzzyVariableSet groups variables under a name. For output shapes,
 * SetValueAndCreatePolygon builds each set's outline cut at a membership height.
 * GetXIntersectAndUpdatePolygons then trims two neighbouring outlines in place where they cross,
 * and PolygonArea measures the result, so the polygon lists are state shared across those calls in
 * that order.
 */
namespace SELDELOR.AI.FuzzyLogic
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;



    [Serializable]
    public partial class FuzzySet
    {
        /// <summary>
        /// Key for GetItemForName; when two sets share a name only the first in the list is ever
        /// found.
        /// </summary>
        [SerializeField]
        private string setName;

        /// <summary>
        /// Breakpoints read in ascending order by the shape helpers. Only the first
        /// NumElementsForMembershipType entries matter: 3 for a triangle, 4 for a trapezoid, 2 for
        /// either ramp.
        /// </summary>
        [SerializeField]
        private float[] xVals = new float[4];

        [SerializeField]
        private FuzzySet.MembershipTypes membershipType;

        /// <summary>
        /// Not serialized; replaced by SetValueAndCreatePolygon and trimmed in place by
        /// GetXIntersectAndUpdatePolygons.
        /// </summary>
        private List<Vector2> polygonVertices = new List<Vector2>();

        /// <summary>
        /// None and Total carry no shape: GetMembership returns 0 for them and
        /// NumElementsForMembershipType returns 0.
        /// </summary>
        public enum MembershipTypes
        {
            None,
            Triangle,
            Trapieoid,
            Grade,
            ReverseGrade,
            Total
        }
        public FuzzySet()
        {
        }

        /// <summary>
        /// Copies breakpoints, type and name but not polygonVertices, so the copy starts with its
        /// own empty list.
        /// </summary>
        public FuzzySet(FuzzySet refSet)
        {
            for (int i = 0; i < refSet.xVals.Length;i++)
            {
                this.xVals[i] = refSet.xVals[i];
            }
            this.membershipType = refSet.membershipType;
            this.setName = refSet.setName;
        }

        public List<Vector2> PolygonVertices
        {
            get
            {
                return this.polygonVertices;
            }
            set
            {
                this.polygonVertices = value;
            }
        }

        /// <summary>
        /// Dispatches on membershipType to one shape helper; any type outside the four shapes
        /// leaves the result at 0.
        /// </summary>
        internal float GetMembership(float inVal)
        {
            float inValMembership = 0.0f;

            switch (this.membershipType)
            {
                case FuzzySet.MembershipTypes.Triangle:
                    if (this.xVals.Length >= 3)
                    {
                        inValMembership = this.FuzzyTriangle(inVal, this.xVals[0], this.xVals[1], this.xVals[2]);
                    }
                    break;
                case FuzzySet.MembershipTypes.Trapieoid:
                    if (this.xVals.Length >= 4)
                    {
                        inValMembership = this.FuzzyTrapezoid(inVal, this.xVals[0], this.xVals[1], this.xVals[2], this.xVals[3]);
                    }
                    break;
                case FuzzySet.MembershipTypes.Grade:
                    if (this.xVals.Length >= 2)
                    {
                        inValMembership = this.FuzzyGrade(inVal, this.xVals[0], this.xVals[1]);
                    }
                    break;
                case FuzzySet.MembershipTypes.ReverseGrade:
                    if (this.xVals.Length >= 2)
                    {
                        inValMembership = this.FuzzyReverseGrade(inVal, this.xVals[0], this.xVals[1]);
                    }
                    break;

                default:
                    break;
            }

            return inValMembership;
        }

        /// <summary>
        /// Overwrites breakpoints pairwise up to the shorter array. A shorter newVals changes only
        /// the leading points, and extra values are dropped.
        /// </summary>
        internal void AdjustMembershipFunction(float[] newVals)
        {
            for (int i = 0; i < this.xVals.Length && i < newVals.Length; i++)
            {
                this.xVals[i] = newVals[i];
            }
        }

        public float GetMinVal()
        {
            return this.xVals[0];
        }

        /// <summary>
        /// Uses the last breakpoint the shape actually reads, e.g. xVals[2] for a triangle rather
        /// than xVals[3].
        /// </summary>
        public float GetMaxVal()
        {
            int totalElements = FuzzySet.NumElementsForMembershipType(this.membershipType);
            return this.xVals[totalElements - 1];
        }


        public static int NumElementsForMembershipType(FuzzySet.MembershipTypes inType)
        {
            int retVal = 0;
            switch (inType)
            {
                case MembershipTypes.Triangle:
                    retVal = 3;
                    break;
                case MembershipTypes.Trapieoid:
                    retVal = 4;
                    break;
                case MembershipTypes.Grade:
                case MembershipTypes.ReverseGrade:
                    retVal = 2;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Rising ramp: 0 up to x0, 1 from x1, and (x - x0)/(x1 - x0) in between. With x0=2, x1=6
        /// and x=3 that is 3/4 - 2/4 = 0.25.
        /// </summary>
        private float FuzzyGrade(float x, float x0, float x1)
        {
            float result = 0.0f;
            if (x <= x0)
            {
                result = 0.0f;
            }
            else if (x >= x1)
            {
                result = 1.0f;
            }
            else
            {
                result = x / (x1 - x0) - x0 / (x1 - x0);
           }
            
            return result;
                

        }

        /// <summary>
        /// Mirror of FuzzyGrade, (x1 - x)/(x1 - x0) between the points. With x0=2, x1=6 and x=3
        /// this gives -3/4 + 6/4 = 0.75.
        /// </summary>
        private float FuzzyReverseGrade(float x, float x0, float x1)
        {
            float result = 0.0f;
            if (x <= x0)
            {
                result = 1.0f;
            }
            else if (x >= x1)
            {
                result = 0.0f;
            }
            else
            {
                result = -x / (x1 - x0) + x1 / (x1 - x0);
            }

            return result;


        }
        /// <summary>
        /// Peak of 1 at x1, falling linearly to 0 at x0 and x2. For breakpoints 0,5,10, an input of
        /// 7.5 reaches the last branch: -7.5/5 + 10/5 = 0.5.
        /// </summary>
        private float FuzzyTriangle(float x, float x0, float x1, float x2)
        {
            float result = 0.0f;
            if (x <= x0 || x >= x2)  // note if they are equal no need to evaluate 
            {
                result = 0.0f;
            }
            else if (x == x1)
            {
                result = 1.0f;
            }
            else if (x < x1 && x > x0)
            {
                result =   x / (x1 - x0) - x0 / (x1 - x0);
            }
            else  // x is > x1 and x < x2
            {
                result =   -x / (x2 - x1) + x2 / (x2 - x1);
            }

            return result;
        }
        /// <summary>
        /// Like the triangle but flat at 1 across [x1, x2]. The outer and plateau tests run first,
        /// so each slope formula only sees x strictly inside its own edge.
        /// </summary>
        private float FuzzyTrapezoid(float x, float x0, float x1, float x2, float x3)
        {
            float result = 0.0f;
            if (x <= x0 || x >= x3)  // note if they are equal no need to evaluate 
            {
                result = 0.0f;
            }
            else if (x >= x1 && x <= x2)
            {
                result = 1.0f;
            }
            else if (x > x0 && x < x1)
            {
                result =   x / (x1 - x0) - x0 / (x1 - x0);
            }
            else  //(x > x2 && x < x3)  
            {
                result = - x / (x3 - x2) + x3 / (x3 - x2);
            }

            return result;
        }

        public static FuzzySet GetItemForName(string refName, List<FuzzySet> listOfItems)
        {
            // search for ref in passed in list.
            for (int i = 0; i < listOfItems.Count; i++)
            {
                if (listOfItems[i].setName == refName)
                {
                    return listOfItems[i];
                }
            }
            // none found
            return null;

        }

        /// <summary>
        /// Trapezoid (shoelace) sum over every edge, with the first point appended so the closing
        /// edge is counted; edges lying on y=0 add nothing. Vertices ordered left to right along
        /// the top, as GetPolygonForValue builds them, give a positive total. For example,
        /// (0,0),(5,1),(10,0) sums 2.5 + 2.5 + 0 = 5.
        /// </summary>
        internal static float SignedPolygonArea(List<Vector2> Points)
        {
            int lastElement = Points.Count;
            Vector2[] pointsCopy = new Vector2[lastElement + 1];
            Points.CopyTo(pointsCopy, 0);
            pointsCopy[lastElement] = Points[0];  // we need to add the first point a second time to the list for the math to work
            float total = 0.0f;
            for (int i = 0; i < lastElement; i++)
            {
                float temp = (pointsCopy[i + 1].x - pointsCopy[i].x) * (pointsCopy[i + 1].y + pointsCopy[i].y) / 2;
                total += temp;
            }
            return total;
        }

        /// <summary>
        /// Taking the absolute value makes the result independent of winding order; reads no
        /// instance state.
        /// </summary>
        public float PolygonArea(List<Vector2> Points)
       {
            return Math.Abs(SignedPolygonArea(Points));
        }

        /// <summary>
        /// minVal and maxVal are the owning variable's range, used only to close the open ends of
        /// ramp shapes.
        /// </summary>
        internal void SetValueAndCreatePolygon(float val, float minVal, float maxVal)
        {
            this.polygonVertices = GetPolygonForValue(val, minVal, maxVal);
        }

        /// <summary>
        /// Builds the set's shape cut off at height val1 as vertices from the left foot across the
        /// top to the right foot. Triangle 0,5,10 at 0.5 yields (0,0),(2.5,0.5),(7.5,0.5),(10,0),
        /// whose area is 3.75. With val1 at 0 only the two feet remain, so the area is 0.
        /// </summary>
        private List<Vector2> GetPolygonForValue(float val1, float minX, float maxX)
        {
            List<Vector2> polygon = new List<Vector2>(4);
            Vector2 point1 = Vector2.zero;
            Vector2 point2 = Vector2.zero;
            if (this.membershipType != FuzzySet.MembershipTypes.ReverseGrade)
            {
                // Point on the rising edge from (xVals[0],0) to (xVals[1],1) at height val1.
                float x1 = GetXIntersect(new Vector2(this.xVals[0], 0), new Vector2(this.xVals[1], 1), val1);

                point1 = new Vector2(this.xVals[0], 0);
                polygon.Add(point1);
                if (val1 > 0.0f)
                {
                    polygon.Add(new Vector2(x1, val1));
                }
            }
            else
            {
                // A reverse grade stays at 1 below its first breakpoint, so its left side is
                // closed vertically at the variable minimum.
                polygon.Add(new Vector2(minX, 0));
                if (val1 > 0.0f)
                {
                    point1 = new Vector2(minX, val1);
                    polygon.Add(point1);
                }
            }
            int elemCount = FuzzySet.NumElementsForMembershipType(this.membershipType);

            if (this.membershipType != FuzzySet.MembershipTypes.Grade)
            {
                // The falling edge runs from the second-to-last to the last used breakpoint. For a
                // reverse grade, with two points, that is xVals[0] to xVals[1].
                float x2 = GetXIntersect(new Vector2(this.xVals[elemCount - 2], 1), new Vector2(this.xVals[elemCount - 1], 0), val1);
                point2 = new Vector2(x2, val1);
                if (point2.x != point1.x && val1 > 0.0f)
                {
                    polygon.Add(point2);
                }

                polygon.Add(new Vector2(this.xVals[elemCount - 1], 0));
            }
            else
            {
                // A grade stays at 1 above its last breakpoint, so its right side is closed
                // vertically at the variable maximum.
                if (val1 > 0.0f)
                {
                    polygon.Add(new Vector2(maxX, val1));
                }
                polygon.Add(new Vector2(maxX, 0));
            }

            return polygon;
        }

        /// <summary>
        /// Solves y = m x + b for the line through both points, and returns point1.x when the line
        /// is vertical. For (0,0),(5,1) at y 0.5: m=0.2, b=0, x=2.5.
        /// </summary>
        internal static float GetXIntersect(Vector2 point1, Vector2 point2, float yVal)
        {
            float x = point1.x;

            if (point1.x == point2.x) // no intersection
            {
                return x;
            }
            float m = (point1.y - point2.y) / (point1.x - point2.x); // m = deltaY / deltaX;
            float b = point1.y - m * point1.x;
            x = (yVal - b) / m; // (y - b) / m;
            // start y = mx + b for y => (y - b) / m = x 

            return x;

        }

        /// <summary>
        /// Scans set1's edges in order, testing each against all of set2's edges, and stops at the
        /// first crossing FindIntersection reports. It then rewrites both polygonVertices lists in
        /// place: set1 keeps vertices up to that edge and ends at the crossing and its foot on y=0,
        /// while set2 drops everything before the crossing and starts at that foot and crossing.
        /// Returns the crossing x, or 0 with both lists untouched when none is found.
        /// </summary>
        internal static float GetXIntersectAndUpdatePolygons(FuzzySet set1, FuzzySet set2)
        {
            float xVal = 0.0f;
            List<Vector2> set1Points = set1.polygonVertices;
            List<Vector2> set2Points = set2.polygonVertices;
            bool foundIntersection = false;
            for (int i = 0; i < set1Points.Count - 1 && !foundIntersection; i++)
            {
                for (int j = 0; j < set2Points.Count - 1 && !foundIntersection; j++)
                {
                    Vector2 interSect;
                    if (FindIntersection(set1Points[i], set1Points[i + 1], set2Points[j], set2Points[j + 1], out interSect))
                    {
                        foundIntersection = true;
                        Vector2 baseIntersectPoint = new Vector2(interSect.x, 0.0f);
                        set1Points.RemoveRange(i + 1, set1Points.Count - (i + 1));
                        set2Points.RemoveRange(0, j + 1);
                        j = 0;
                        set1Points.Add(interSect);
                        // A crossing on y=0 is its own foot, so a separate foot vertex is added
                        // only when the crossing lies above the axis.
                        if (interSect != baseIntersectPoint)
                        {
                            set1Points.Add(baseIntersectPoint);
                        }
                        // Keeps the crossing from appearing twice when set2's remaining list
                        // already begins with it.
                        if (set2Points.Count == 0 || set2Points[0] != interSect)
                        {
                            set2Points.Insert(0, interSect);
                            j++;
                        }
                        if (interSect != baseIntersectPoint)
                        {
                            set2Points.Insert(0, baseIntersectPoint);
                        }
                        xVal = interSect.x;
                    }
                }
            }
            return xVal;
        }
    }

    [Serializable]
    public class FuzzyVariable
    {
        [SerializeField]
        private string variableName;

       [SerializeField]
        private float minVal;

        [SerializeField]
        private float maxVal = 1.0f;

        [SerializeField]
        private float testValue;

        /// <summary>
        /// Current crisp input. It is not serialized, so it is 0 after Unity deserializes until
        /// SetValue runs.
        /// </summary>
        private float varValue;

        [SerializeField]
        private List<FuzzySet> sets = new List<FuzzySet>();

        /// <summary>
        /// Deep-copies the sets through FuzzySet's copy constructor, so adjusting breakpoints on
        /// the copy leaves the source unchanged.
        /// </summary>
        public FuzzyVariable(FuzzyVariable refVal)
        {
            this.variableName = refVal.variableName;
            this.sets = new List<FuzzySet>();
            for (int i = 0; i < refVal.sets.Count;i++)
            {
                this.sets.Add(new FuzzySet(refVal.sets[i]));
            }
            this.minVal = refVal.minVal;
            this.maxVal = refVal.maxVal;
            this.testValue = refVal.testValue;
            this.varValue = refVal.varValue;
        }

        public float TestValue {
            get { return this.testValue; }
        }
        public FuzzyVariable()
        {

        }
        // return the membership value for the current set.
        internal float GetDegreeMembership(string setName)
        {
            // Evaluates the value last stored by SetValue.
            return this.GetDegreeMembership(this.varValue, setName);
        }

        internal void AdjustMembershipFunction(string setName, float[] newVals)
        {

            // An unknown set name is ignored without error.
            FuzzySet set = FuzzySet.GetItemForName(setName, this.sets);
            if (set != null)
            {
                set.AdjustMembershipFunction(newVals);
            }

        }

        public FuzzySet GetSetForName(string setName)
        {
            return FuzzySet.GetItemForName(setName, this.sets);
        }
        internal float GetDegreeMembership(float inVal, string setName)
        {
            float getVal = 0.0f;
            // An unknown set name yields 0, which callers cannot tell apart from zero membership.
            FuzzySet set = FuzzySet.GetItemForName(setName, this.sets);
            if (set != null)
            {
                getVal = set.GetMembership(inVal);
            }
            else
            {
            }
            return getVal;
        }

        internal static FuzzyVariable GetItemForName(string refName, List<FuzzyVariable> listOfItems)
        {
            // search for ref in passed in list.
            for (int i = 0; i < listOfItems.Count; i++)
            {
                // The first variable with a matching name wins; null is returned when none match.
                if (listOfItems[i].variableName == refName)
                {
                    return listOfItems[i];
                }
            }
            // none found
            return null;
        }
        public void SetValue(float newValue)
        {
            // Clamps to [minVal, maxVal] before storing. With the default range 0..1,
            // SetValue(1.4) stores 1 and SetValue(-2) stores 0.
            if (newValue > this.maxVal)
            {
                newValue = this.maxVal;
            }
            else if (newValue < this.minVal)
            {
                newValue = this.minVal;
            }
            this.varValue = newValue;
        }

    }

    /// <summary>
    /// Named group of variables that Unity serializes together.
    /// </summary>
    [Serializable]
    public class FuzzyVariableSet
    {
        [SerializeField]
        private string setName = string.Empty;

        [SerializeField]
        private List<FuzzyVariable> allVariables = new List<FuzzyVariable>();

        public string SetName
        {
            get
            {
                return this.setName;
            }
            set
            {
                this.setName = value;
            }
        }

        public List<FuzzyVariable> AllVariables
        {
            get
            {
                // Returns the live list, so callers that add or remove variables change this group
                // directly.
                return this.allVariables;
            }
        }
    }
}
