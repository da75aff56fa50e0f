/*
 * Declares on a field a condition that another field of a ScriptableObject holds, or does not
 * hold, a given value, and a field may carry several such conditions. IsAttributeDataCorrect<T>
 * must run first: it finds the named field on T by reflection, checks that field's type against
 * requiredValue and caches the FieldInfo. IsDependencyCorrect then converts a supplied value to
 * requiredValue's type and compares the two. Until the lookup has succeeded, it logs an error and
 * reports the condition as met.
 */
using System;
using System.Reflection;

using UnityEngine;

namespace BrareBex.UIListView
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class UIListViewDependencyAttribute : Attribute
    {
        public readonly object requiredValue;

        /// <summary>
        /// Name of field that this dependency requires
        /// </summary>
        private readonly string fieldName;

        private FieldInfo fieldInfo;

        /// <summary>
        /// True requires the named field to equal requiredValue, and false requires it to differ.
        /// </summary>
        private bool equals = true;

        public FieldInfo Field { get { return this.fieldInfo; } }


        #region Constructors

        public UIListViewDependencyAttribute(string setFieldName,
                                               object setRequiredValue,
                                               bool setEquals = true)
        {
            this.fieldName = setFieldName;
            this.requiredValue = setRequiredValue;
            this.equals = setEquals;
        }
        #endregion


        #region Startup - Logic

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T">ScriptableObject type that this UIListViewDependencyAttribute is being used on.</typeparam>
        /// <returns></returns>
        public bool IsAttributeDataCorrect<T>() where T : ScriptableObject
        {
            // GetField with only a name matches public fields only, so a private target field is
            // reported as missing.
            this.fieldInfo = typeof(T).GetField(this.fieldName);

            if (this.fieldInfo == null)
            {
                Debug.LogErrorFormat("ServerConfigDependency - no field found with the name {0}.",
                                     this.fieldName);

                return false;
            }
            else if (this.fieldInfo.FieldType != this.requiredValue.GetType())
            {
                Debug.LogError("ServerConfigDependency - requiredValue is of a different type to the FieldType.");

                return false;
            }

            return true;
        }
        #endregion

        #region Public Logic

        public bool IsDependencyCorrect(object elementValue)
        {
            if (this.fieldInfo == null ||
                this.requiredValue == null)
            {
                Debug.LogErrorFormat("Dependency set up incorrectly; fieldName = {0}", this.fieldName);

                return true;
            }

            object fieldValue = null;

            // Converts elementValue to requiredValue's type so that Equals compares like with
            // like. For example, the int 1 becomes the bool true when requiredValue is a bool.
            switch (Type.GetTypeCode(this.requiredValue.GetType()))
            {
                case TypeCode.Boolean:
                    fieldValue = Convert.ToBoolean(elementValue);
                    break;
                case TypeCode.Int32:
                    fieldValue = Convert.ToInt32(elementValue);
                    break;
                case TypeCode.String:
                    fieldValue = elementValue.ToString();
                    break;
                default:
                    Debug.LogWarningFormat("UIListViewDependencyAttribute::IsDependencyCorrect - type '{0}' is not currently handled; using default conversion.", Type.GetTypeCode(this.requiredValue.GetType()).ToString());
                    fieldValue = elementValue;
                    break;
            }

            // Fails when the match result differs from equals. With requiredValue true and equals
            // false, an element value of true matches, so the method returns false.
            if ((fieldValue.Equals(this.requiredValue) && this.equals == false) || // does it fail a not-equals test?
                (fieldValue.Equals(this.requiredValue) == false && this.equals == true)) // does it fail an 'equals' test?
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
