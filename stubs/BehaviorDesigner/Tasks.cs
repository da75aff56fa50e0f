// Stand-in for Behavior Designer's task classes (Task, Action, Conditional, ParentTask, Composite, Decorator, Sequence, ConditionalEvaluator, TaskStatus), so the game's behaviour trees run outside the engine.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus { Inactive, Failure, Success, Running }

    /// <summary>A node of a behaviour tree. The owning tree calls OnAwake once, then per run OnStart, OnUpdate until it is no longer Running, and OnEnd.</summary>
    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        private Behavior owner;
        private string friendlyName = "";
        private bool disabled;

        // Run state kept by the owning tree.
        internal bool isRunning;
        internal int lastTick = -1;
        internal Dictionary<string, List<Coroutine>> namedCoroutines;

        public Behavior Owner { get { return owner; } set { owner = value; } }
        public string FriendlyName { get { return friendlyName; } set { friendlyName = value; } }
        public bool Disabled { get { return disabled; } set { disabled = value; } }

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
        public virtual void OnEnd() { }
        public virtual void OnReset() { }
        /// <summary>Score used by utility-driven parents; 0 unless a task says otherwise.</summary>
        public virtual float GetUtility() { return 0f; }

        internal void SetOwner(Behavior behavior)
        {
            owner = behavior;
            gameObject = behavior != null ? behavior.gameObject : null;
            transform = behavior != null ? behavior.transform : null;
        }

        protected T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        /// <summary>The given object, or the tree's own object when none is given.</summary>
        protected GameObject GetDefaultGameObject(GameObject go) { return go == null ? gameObject : go; }

        protected Coroutine StartCoroutine(IEnumerator routine) { return owner.StartCoroutine(routine); }

        /// <summary>Starts the coroutine method of this task with the given name (public or not) on the owning tree.</summary>
        protected Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = FindMethod(methodName);
            if (method == null)
            {
                Debug.LogError("Task " + GetType().Name + " has no coroutine named " + methodName);
                return null;
            }
            Coroutine c = owner.StartCoroutine((IEnumerator)method.Invoke(this, null));
            if (namedCoroutines == null) namedCoroutines = new Dictionary<string, List<Coroutine>>();
            List<Coroutine> list;
            if (!namedCoroutines.TryGetValue(methodName, out list)) namedCoroutines[methodName] = list = new List<Coroutine>();
            list.Add(c);
            return c;
        }

        protected void StopCoroutine(string methodName)
        {
            List<Coroutine> list;
            if (namedCoroutines == null || owner == null || !namedCoroutines.TryGetValue(methodName, out list)) return;
            foreach (Coroutine c in list) if (c != null) owner.StopCoroutine(c);
            list.Clear();
        }

        private MethodInfo FindMethod(string name)
        {
            for (System.Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    /// <summary>A leaf that does something.</summary>
    public abstract class Action : Task { }

    /// <summary>A leaf that tests something and answers Success or Failure.</summary>
    public abstract class Conditional : Task { }

    /// <summary>A task with children. The tree asks CanExecute/CurrentChildIndex which child to run next and reports each result with OnChildExecuted.</summary>
    public abstract class ParentTask : Task
    {
        protected List<Task> children = new List<Task>();

        public List<Task> Children { get { return children; } }

        public void AddChild(Task child) { children.Add(child); }

        public virtual int CurrentChildIndex() { return 0; }
        public virtual bool CanExecute() { return false; }
        public virtual void OnChildExecuted(TaskStatus childStatus) { }
        /// <summary>The status the task ends with, given the last status it reached.</summary>
        public virtual TaskStatus OverrideStatus(TaskStatus status) { return status; }
        /// <summary>The status the task ends with when it is interrupted.</summary>
        public virtual TaskStatus OverrideStatus() { return TaskStatus.Running; }
    }

    public abstract class Composite : ParentTask { }

    /// <summary>A parent of one child that runs it once per activation.</summary>
    public abstract class Decorator : ParentTask
    {
        private TaskStatus executionStatus = TaskStatus.Inactive;

        public override bool CanExecute() { return executionStatus == TaskStatus.Inactive || executionStatus == TaskStatus.Running; }
        public override void OnChildExecuted(TaskStatus childStatus) { executionStatus = childStatus; }
        public override void OnEnd() { executionStatus = TaskStatus.Inactive; }
    }

    /// <summary>Runs its children in order until one fails.</summary>
    public class Sequence : Composite
    {
        private int currentChildIndex;
        private TaskStatus executionStatus = TaskStatus.Inactive;

        public Sequence() { }

        public override int CurrentChildIndex() { return currentChildIndex; }
        public override bool CanExecute() { return currentChildIndex < children.Count && executionStatus != TaskStatus.Failure; }
        public override void OnChildExecuted(TaskStatus childStatus) { currentChildIndex++; executionStatus = childStatus; }
        public override void OnEnd() { executionStatus = TaskStatus.Inactive; currentChildIndex = 0; }
    }

    /// <summary>Runs its child only if the conditional task succeeds (checked at start, and every tick while the child runs when reevaluate is set).</summary>
    public class ConditionalEvaluator : Decorator
    {
        public SharedBool reevaluate;
        public Conditional conditionalTask;

        protected bool conditionalTaskFailed;
        private bool checkedThisRun;

        public override bool CanExecute()
        {
            if (conditionalTaskFailed) return false;
            if (!checkedThisRun || (reevaluate != null && reevaluate.Value && children.Count > 0 && children[0].isRunning))
            {
                checkedThisRun = true;
                conditionalTaskFailed = EvaluateConditional() != TaskStatus.Success;
                if (conditionalTaskFailed) return false;
            }
            return base.CanExecute();
        }

        private TaskStatus EvaluateConditional()
        {
            if (conditionalTask == null) return TaskStatus.Success;
            conditionalTask.OnStart();
            TaskStatus s = conditionalTask.OnUpdate();
            conditionalTask.OnEnd();
            return s;
        }

        public override TaskStatus OverrideStatus(TaskStatus status)
        {
            return conditionalTaskFailed ? TaskStatus.Failure : status;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            conditionalTaskFailed = false;
            checkedThisRun = false;
        }
    }
}
