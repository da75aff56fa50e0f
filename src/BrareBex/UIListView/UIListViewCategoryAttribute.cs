/*
 * Attribute, allowed once per field, that tags the field with an integer category number, read
 * back through the public category field.
 */
using System;

using UnityEngine;

namespace BrareBex.UIListView
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class UIListViewCategoryAttribute : Attribute
    {
        public int category;

        #region Constructors
        public UIListViewCategoryAttribute(int setCategory)
        {
            this.category = setCategory;
        }
        #endregion
    }
}
