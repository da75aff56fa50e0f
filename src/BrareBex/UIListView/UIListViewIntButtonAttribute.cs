/*
 * Attaches an integer button to a field: each instance names a method and the int it passes, and a
 * field may carry several instances to form a set of buttons. CompareTo orders instances by that
 * int, so a set declared as 3, 1, 2 sorts to 1, 2, 3. ButtonMethod calls a method, resolved by the
 * caller, on a target object, passing the stored value as its single argument.
 */
using System;
using System.Reflection;

using UnityEngine;

namespace BrareBex.UIListView
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class UIListViewIntButtonAttribute : Attribute, IComparable<UIListViewIntButtonAttribute>
    {
        /// <summary>
        /// String to use to find the delegate that this UIListViewIntButton should call.
        /// </summary>
        private readonly string delegateName;

        /// <summary>
        /// Int value to pass to the delegate (i.e. to find out which button was pressed).
        /// </summary>
        [SerializeField]
        private readonly object delegateValue;

        #region Public - Getters & Setters
        public string DelegateName { get { return this.delegateName; } }

        /// <summary>
        /// The value is stored as a boxed int, so this conversion returns it unchanged.
        /// </summary>
        public int DelegateValue { get { return Convert.ToInt32(this.delegateValue); } }
        #endregion

        #region Constructors
        public UIListViewIntButtonAttribute(string setDelegateName, int setDelegateValue)
        {
            this.delegateName = setDelegateName;
            this.delegateValue = setDelegateValue;
        }
        #endregion


        #region Comparison
        public int CompareTo(UIListViewIntButtonAttribute obj)
        {
            if (obj != null)
            {
                int comparison = this.DelegateValue.CompareTo(obj.DelegateValue);
                return comparison;
            }

            // Comparing against null throws, instead of placing the null first or last.
            throw new ArgumentException("Object is not a UIListViewIntButtonAttribute");
        }
        #endregion


        #region Public - Button Delegate

        public void ButtonMethod(MethodInfo methodInfo, object delegateObject)
        {
            if (methodInfo != null)
            {
                if (delegateObject != null)
                {
                    // The target method must take exactly one parameter that accepts the boxed
                    // int, as CharacterLoadoutConfig.ArchetypeButton does. Any other signature
                    // makes Invoke throw.
                    methodInfo.Invoke(delegateObject, new object[] { this.delegateValue });
                }
                else
                {
                    Debug.LogError("UIListViewButtonAttribute::ButtonMethod - delegateObject is null");
                }

            }
            else
            {
                Debug.LogError("UIListViewButtonAttribute::ButtonMethod - methodInfo is null");
            }
        }
        #endregion
    }
}
