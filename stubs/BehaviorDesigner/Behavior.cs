// Stand-in for Behavior Designer's Behavior, BehaviorTree and BehaviorManager, so the game's behaviour trees run outside the engine.
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// A component holding named shared variables and a root task, ticked once per frame from Update:
    /// every running task gets OnUpdate until it answers Success or Failure, parents step through their children
    /// within the frame, and a task never runs twice in one frame (the rest waits for the next one).
    /// </summary>
    public abstract class Behavior : MonoBehaviour
    {
        public delegate void BehaviorHandler(Behavior behavior);

        private readonly List<SharedVariable> variables = new List<SharedVariable>();
        private readonly HashSet<Task> interrupted = new HashSet<Task>();
        private Task rootTask;
        private bool initialized;
        private bool executing;
        private bool paused;
        private bool started;
        private int tick;
        private TaskStatus executionStatus = TaskStatus.Inactive;

        public bool StartWhenEnabled = true;
        public bool PauseWhenDisabled;
        public bool RestartWhenComplete;

        public event BehaviorHandler OnBehaviorStart;
        public event BehaviorHandler OnBehaviorEnd;

        /// <summary>The tree's root. Set it (and the variables) before the tree is first enabled.</summary>
        public Task RootTask { get { return rootTask; } set { rootTask = value; initialized = false; } }

        public TaskStatus ExecutionStatus { get { return executionStatus; } }

        public SharedVariable GetVariable(string name)
        {
            for (int i = 0; i < variables.Count; i++)
                if (variables[i].Name == name) return variables[i];
            return null;
        }

        /// <summary>Adds the variable under the name, or hands its value to the existing variable of that name (so bound tasks see it).</summary>
        public void SetVariable(string name, SharedVariable item)
        {
            SharedVariable existing = GetVariable(name);
            if (existing != null && existing != item && existing.GetType() == item.GetType())
            {
                existing.SetValue(item.GetValue());
                return;
            }
            item.Name = name;
            item.IsShared = true;
            if (existing != null) variables.Remove(existing);
            variables.Add(item);
            if (initialized) Bind();
        }

        public void SetVariableValue(string name, object value)
        {
            SharedVariable v = GetVariable(name);
            if (v != null) v.SetValue(value);
        }

        protected virtual void Start()
        {
            started = true;
            if (StartWhenEnabled && enabled) EnableBehavior();
        }

        protected virtual void OnEnable()
        {
            if (paused) paused = false;
            else if (started && StartWhenEnabled && !executing) EnableBehavior();
        }

        protected virtual void OnDisable()
        {
            if (executing) DisableBehavior(PauseWhenDisabled);
        }

        protected virtual void Update()
        {
            if (executing && !paused) Tick();
        }

        public void EnableBehavior()
        {
            if (rootTask == null) return;
            if (!initialized) Initialize();
            if (paused) { paused = false; return; }
            if (executing) return;
            executing = true;
            executionStatus = TaskStatus.Running;
            if (OnBehaviorStart != null) OnBehaviorStart(this);
        }

        public void DisableBehavior() { DisableBehavior(false); }

        /// <summary>With pause the tree keeps where it was and carries on when enabled again; otherwise it stops and starts over.</summary>
        public void DisableBehavior(bool pause)
        {
            if (!executing) return;
            if (pause) { paused = true; return; }
            if (rootTask != null) Abort(rootTask);
            interrupted.Clear();
            executing = false;
            paused = false;
            executionStatus = TaskStatus.Inactive;
        }

        /// <summary>Runs one frame of the tree.</summary>
        public void Tick()
        {
            if (rootTask == null) return;
            tick++;
            TaskStatus status = Run(rootTask);
            if (status == TaskStatus.Running) return;
            executionStatus = status;
            if (!RestartWhenComplete)
            {
                executing = false;
                if (OnBehaviorEnd != null) OnBehaviorEnd(this);
            }
        }

        internal void Interrupt(Task task) { interrupted.Add(task); }

        private TaskStatus Run(Task task)
        {
            if (!task.isRunning)
            {
                task.isRunning = true;
                task.OnStart();
            }
            task.lastTick = tick;
            TaskStatus status;
            ParentTask parent = task as ParentTask;
            if (parent == null) status = task.OnUpdate();
            else if (interrupted.Remove(parent))
            {
                foreach (Task child in parent.Children) Abort(child);
                status = parent.OverrideStatus();
            }
            else status = RunChildren(parent);
            if (status != TaskStatus.Running)
            {
                task.isRunning = false;
                task.OnEnd();
            }
            return status;
        }

        private TaskStatus RunChildren(ParentTask parent)
        {
            TaskStatus last = TaskStatus.Inactive;
            List<Task> children = parent.Children;
            while (true)
            {
                bool can = parent.CanExecute();
                int index = parent.CurrentChildIndex();
                if (!can)
                {
                    // A parent that stopped wanting its running child ends it.
                    for (int i = 0; i < children.Count; i++) if (children[i].isRunning) Abort(children[i]);
                    break;
                }
                if (index < 0 || index >= children.Count) break;
                Task child = children[index];
                // A task that already ran this frame waits for the next one.
                if (child.lastTick == tick && !child.isRunning) return TaskStatus.Running;
                TaskStatus s = Run(child);
                if (s == TaskStatus.Running) return TaskStatus.Running;
                last = s;
                parent.OnChildExecuted(s);
            }
            TaskStatus result = parent.OverrideStatus(last);
            return result == TaskStatus.Inactive ? TaskStatus.Success : result;
        }

        /// <summary>Ends a task and every running task below it.</summary>
        private void Abort(Task task)
        {
            ParentTask parent = task as ParentTask;
            if (parent != null) foreach (Task child in parent.Children) Abort(child);
            if (task.isRunning)
            {
                task.isRunning = false;
                task.OnEnd();
            }
        }

        private void Initialize()
        {
            initialized = true;
            Bind();
            foreach (Task t in AllTasks()) t.OnAwake();
        }

        /// <summary>Gives every task its owner, fills unset shared fields, and points fields naming a tree variable at that variable.</summary>
        private void Bind()
        {
            foreach (Task t in AllTasks())
            {
                t.SetOwner(this);
                for (System.Type type = t.GetType(); type != null && type != typeof(Task); type = type.BaseType)
                {
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(SharedVariable).IsAssignableFrom(f.FieldType)) continue;
                        SharedVariable value = (SharedVariable)f.GetValue(t);
                        if (value == null)
                        {
                            if (f.FieldType.IsAbstract || f.FieldType.GetConstructor(System.Type.EmptyTypes) == null) continue;
                            value = (SharedVariable)System.Activator.CreateInstance(f.FieldType);
                            f.SetValue(t, value);
                        }
                        if (string.IsNullOrEmpty(value.Name)) continue;
                        SharedVariable shared = GetVariable(value.Name);
                        if (shared != null && f.FieldType.IsInstanceOfType(shared)) f.SetValue(t, shared);
                    }
                }
            }
        }

        private IEnumerable<Task> AllTasks()
        {
            if (rootTask == null) yield break;
            Stack<Task> stack = new Stack<Task>();
            stack.Push(rootTask);
            while (stack.Count > 0)
            {
                Task t = stack.Pop();
                yield return t;
                ConditionalEvaluator ce = t as ConditionalEvaluator;
                if (ce != null && ce.conditionalTask != null) stack.Push(ce.conditionalTask);
                ParentTask p = t as ParentTask;
                if (p != null) for (int i = p.Children.Count - 1; i >= 0; i--) stack.Push(p.Children[i]);
            }
        }
    }

    /// <summary>The behaviour tree component.</summary>
    public class BehaviorTree : Behavior { }

    /// <summary>The library's tree runner; here each tree ticks itself, and this only forwards interruptions.</summary>
    public class BehaviorManager
    {
        private static BehaviorManager s_Instance;

        public static BehaviorManager instance { get { return s_Instance ?? (s_Instance = new BehaviorManager()); } }

        /// <summary>Stops the running tasks below the given task; it then ends with its OverrideStatus() on the tree's next tick.</summary>
        public void Interrupt(Behavior behavior, Task task)
        {
            if (behavior != null && task != null) behavior.Interrupt(task);
        }
    }
}
