/*
 * Drives a debug panel instantiated from the DebugUI prefab in Resources, with a title and a list
 * of text rows assigned in the inspector; setters skip missing references or rows. The same file
 * adds AlmostEquals tolerance checks for vectors, rotations and floats, and an in-place list
 * shuffle.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using SELDELOR.Utils;

namespace SELDELOR.Utils
{
    public class DebugUIText : MonoBehaviour
    {
        [SerializeField] private GameObject ParentObj;
        [SerializeField] private TextMeshProUGUI TitleText = null;
        [SerializeField] private List<TextMeshProUGUI> TextRows = null;

        //Create
        public static GameObject Create()
        {
            // Returns the instantiated root GameObject, not a DebugUIText, so callers must fetch
            // the component themselves.
            GameObject testTextObj = Instantiate(Resources.Load<GameObject>("DebugUI"));
            if (testTextObj != null)
            {
                return testTextObj;
            }
            return null;
        }

        public void SetPosition(Vector2 pos)
        {
            // A Vector2 converts to a Vector3 with z of 0.
            this.transform.localPosition = pos;
        }

        public void Enable(bool bEnable)
        {
            if (ParentObj)
            {
                ParentObj.SetActive(bEnable);
            }
        }

        public void EnableRow(int row, bool bEnable)
        {
            // Rows at or past the list count are ignored.
            if (TextRows.Count > 0 && row < TextRows.Count)
            {
                this.TextRows[row].enabled = bEnable;
            }
        }
        public void SetTitleText(string strText)
        {
            if (TitleText)
            {
                TitleText.text = strText;
            }
        }

        public void SetRowText(int row, string strText)
        {
            if (TextRows.Count > 0 && row < TextRows.Count)
            {
                TextRows[row].text = strText;
            }
        }
    }
}

//  Vector Extensions
public static class Extensions
{
    //Vector 3
    public static bool AlmostEquals(this Vector3 target, Vector3 second, float sqrMagnitudePrecision)
    {
        // Compares squared distance, so the precision is squared too: 0.01 accepts points closer
        // than 0.1 units.
        return (target - second).sqrMagnitude < sqrMagnitudePrecision;
    }
    public static bool AlmostEquals(this Vector2 target, Vector2 second, float sqrMagnitudePrecision)
    {
        return (target - second).sqrMagnitude < sqrMagnitudePrecision;
    }

    public static bool AlmostEquals(this Quaternion target, Quaternion second, float maxAngle)
    {
        // Quaternion.Angle is in degrees.
        return Quaternion.Angle(target, second) < maxAngle;
    }

    public static bool AlmostEquals(this float target, float second, float floatDiff)
    {
        return Mathf.Abs(target - second) < floatDiff;
    }
}

namespace BrareBex.Utils
{
    public static class ListFunctionality
    {
        //Shuffle the list 
        public static void Shuffle<T>(this List<T> list)
        {
            System.Random rng = new System.Random();
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // k is drawn from 0 to n inclusive, so an element can stay put; with three items,
                // n goes 2 then 1, and each step swaps slot n with a random slot at or before it.
                int k = rng.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
