/*
 * Marker attribute allowed once per field. Its presence on a field is the only information it
 * carries.
 */
using System;

using UnityEngine;

namespace BrareBex.UIListView
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class UIListViewRemapControlAttribute : Attribute
    {
        #region Constructors
        public UIListViewRemapControlAttribute(params object[] elements)
        {
        }
        #endregion

    }
}
