// Stand-in for Behavior Designer's shared variables (SharedVariable, SharedVariable<T> and the Shared* kinds), so the game's behaviour tree tasks run outside the engine.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>A named value that tasks and the tree share. A task field whose Name matches a tree variable is bound to it.</summary>
    public abstract class SharedVariable
    {
        private string mName;
        private bool mIsShared;

        public string Name { get { return mName; } set { mName = value; } }

        /// <summary>True when this value is (or refers to) one of the tree's named variables.</summary>
        public bool IsShared { get { return mIsShared; } set { mIsShared = value; } }

        public abstract object GetValue();
        public abstract void SetValue(object value);
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value { get { return mValue; } set { mValue = value; } }

        public override object GetValue() { return mValue; }

        public override void SetValue(object value) { mValue = value == null ? default(T) : (T)value; }

        public override string ToString() { return mValue == null ? "(null)" : mValue.ToString(); }
    }

    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value) { return new SharedBool { mValue = value }; }
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) { return new SharedFloat { mValue = value }; }
    }

    public class SharedInt : SharedVariable<int>
    {
        public static implicit operator SharedInt(int value) { return new SharedInt { mValue = value }; }
    }

    public class SharedString : SharedVariable<string>
    {
        public SharedString() { mValue = ""; }
        public static implicit operator SharedString(string value) { return new SharedString { mValue = value }; }
    }

    public class SharedVector3 : SharedVariable<Vector3>
    {
        public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { mValue = value }; }
    }

    public class SharedColor : SharedVariable<Color>
    {
        public static implicit operator SharedColor(Color value) { return new SharedColor { mValue = value }; }
    }

    public class SharedGameObject : SharedVariable<GameObject>
    {
    }
}
