/*
 * Keeps an in-memory list of notification tasks read from per-task subkeys under
 * Constants.REGISTRY_PATH_MONITOR, and keeps it current with registry monitors. Initialize starts
 * one monitor on the task root. When that monitor fires, every per-task monitor is torn down, the
 * list is re-read and each task key gets a fresh monitor, while a per-task monitor firing only
 * re-reads the list. Both paths run under lock(this), the same lock the public update methods
 * take, and raise TasksChangedEvent after releasing it. Update methods change a copy of one task
 * and write the changed value to that task's subkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace LorviTo.Truekey.SmartNotifier
{
    /// <summary>
    /// A value type, so reading one out of a list gives a copy; changing its settable properties
    /// affects the list only if the copy is put back, as IncrementDefaultInvokeCount does.
    /// </summary>
    public struct TaskAction
    {
        public TaskAction(string name, int? mode, long? waitTime, long? defaultNexttime, string appPath, string args,int defaultInvokeCount, int flags, string featureName)
        {
            Name = name;
            Action = mode;
            NextWaitTime = waitTime;
            TaskExe = appPath;
            Params = args;
            DefaultTimeInvokeCount = defaultInvokeCount;
            DefaultNextWaitTime = defaultNexttime;
            Flags = flags;
            FeatureName = featureName;
        }

        public string Name { get; private set; }
        public int? Action { get; private set; }
        public long? NextWaitTime { get; private set; }
        public long? DefaultNextWaitTime { get; set; }
        public string TaskExe { get; private set; }
        public string Params { get; private set; }
        public int DefaultTimeInvokeCount { get; set; }
        public int Flags { get; set; }
        public string FeatureName { get; set; }
    }

    public class TaskEntryChangedEventArgs : EventArgs
    {
        public TaskEntryChangedEventArgs(string taskName)
        {
            TaskName = taskName;
        }
        public string TaskName { get; private set; }
    }

    public class TasksRegistry : IDisposable
    {
        public delegate void TasksChanged(object sender, EventArgs args);

        public event TasksChanged TasksChangedEvent;

        /// <summary>
        /// Only ever replaced by a new list, never modified in place, which is what lets GetTasks
        /// hand out the current object.
        /// </summary>
        private List<TaskAction> _taskActions = new List<TaskAction>();
        private List<RegistryEventMonitor> _monitors = new List<RegistryEventMonitor>();
        private RegistryEventMonitor _taskAddDeletedMonitor = null; // to monitor task add/delete
        private RegistryMonitorInfo _registryInfo;
        private bool _inited = false;

        /// <summary>
        /// Only builds the monitors; nothing is watched or read until Initialize succeeds. Watching
        /// goes through Registry.Users with a path from RegistryHelper.WithCurrentUserPath, while
        /// reads and writes below use Registry.CurrentUser.
        /// </summary>
        public TasksRegistry(string path)
        {
            _registryInfo = new RegistryMonitorInfo(RegistryHelper.WithCurrentUserPath(path), Registry.Users);
            _taskAddDeletedMonitor = new RegistryEventMonitor("_TaskMonitor_");
        }

        /// <summary>
        /// Returns true once the root monitor has started. After a failed start _inited stays
        /// false, so a later call tries again, and a call after success does nothing. Must not
        /// follow Dispose, which sets the root monitor to null.
        /// </summary>
        public bool Initialize()
        {
            Logger.Trace("TasksRegistry initialize");
            if (!_inited)
            {
                var ret = _taskAddDeletedMonitor.Start(_registryInfo);
                if (ret)
                {
                    _taskAddDeletedMonitor.NotifyEvent += TaskAddDeletedMonitor_NotifyEvent;
                    InitTasks();
                }

                _inited = ret;
            }

            return _inited;
        }

        /// <summary>
        /// Replaces the whole list with a fresh read; callers hold lock(this) except on the path
        /// from Initialize.
        /// </summary>
        private void SyncTasks()
        {
            Logger.Trace("TasksRegistry Syncing  tasks");
            var tasksFromRegistry = ReadTasksFromRegistry();
            _taskActions = GetValidTasks(tasksFromRegistry);
        }

        /// <summary>
        /// Read the tasks and monitor tasks
        /// </summary>
        private void InitTasks()
        {
            SyncTasks();
            MonitorTasksEntry();
        }

        /// <summary>
        /// Keeps tasks with a non-empty TaskExe and a non-null Action; for example, a subkey
        /// holding only a Params value yields a task whose TaskExe is null, and that task is
        /// dropped.
        /// </summary>
        private static List<TaskAction> GetValidTasks(List<TaskAction> tasks)
        {
            return tasks.Where(x => !string.IsNullOrEmpty(x.TaskExe) && x.Action != null).ToList();
        }

        /// <summary>
        /// Creates one monitor per task in the current list, so SyncTasks must run first. A monitor
        /// that fails to start is logged and disposed; that task stays in the list, but changes to
        /// its values raise no event.
        /// </summary>
        private void MonitorTasksEntry()
        {
            foreach (var taskAction in _taskActions)
            {
                var taskMonitor = new RegistryEventMonitor(Constants.EVENTNAME_NAGUI_REGISTRY_RESPONSE);
                var keyPath = Constants.REGISTRY_PATH_MONITOR +  "\\\\" + taskAction.Name;
                if (taskMonitor.Start(new RegistryMonitorInfo(RegistryHelper.WithCurrentUserPath(keyPath), Registry.Users)))
                {
                    taskMonitor.NotifyEvent += regEventMonitor_NotifyEvent;
                    _monitors.Add(taskMonitor);
                }
                else
                {
                    Logger.Error("TasksRegistry task entry monitoring failed [" + taskAction.Name + "]");
                    taskMonitor.Dispose();
                }
            }
        }

        /// <summary>
        /// A value inside one task key changed while the set of tasks did not, so only the list is
        /// re-read and the existing monitors are kept.
        /// </summary>
        private void regEventMonitor_NotifyEvent(AbstractEventMonitor sender, EventArgs e)
        {
            lock (this)
            {
                SyncTasks();
            }
            RaiseTaskChangedEvent();
        }

        /// <summary>
        /// The task root changed, so a task may have been added or removed. Old per-task monitors
        /// are disposed before InitTasks creates one per current task; otherwise removed tasks
        /// would keep monitors and remaining tasks would get duplicate ones.
        /// </summary>
        private void TaskAddDeletedMonitor_NotifyEvent(AbstractEventMonitor sender, EventArgs e)
        {
            lock (this)
            {
                ClearTaskMonitors();
                InitTasks();
            }
            RaiseTaskChangedEvent();
        }

        private void RaiseTaskChangedEvent()
        {
            if (TasksChangedEvent != null)
            {
                TasksChangedEvent(this, new EventArgs());
            }
        }
        /// <summary>
        /// Unsubscribes before disposing each monitor so a disposed monitor can no longer trigger
        /// SyncTasks; the root monitor is left alone.
        /// </summary>
        private void ClearTaskMonitors()
        {
            foreach (var m in _monitors)
            {
                m.NotifyEvent -= regEventMonitor_NotifyEvent;
                m.Dispose();
            }

            _monitors.Clear();
        }

        /// <summary>
        /// Return a snapshot of the task actions
        /// </summary>
        /// <returns></returns>
        public List<TaskAction> GetTasks()
        {
            // Returns the current list object itself, not a copy. Because updates assign new
            // lists, a caller's reference keeps the values as of the call, unless the caller
            // changes it.
            return _taskActions;
        }

        /// <summary>
        /// Task names are matched case-insensitively and only the first match is used. For example,
        /// a stored count of 2 becomes 3 both in the new list and in the task's
        /// REGISTRY_NAME_NAG_INVOCATION value.
        /// </summary>
        public void IncrementDefaultInvokeCount(string taskName)
        {
            lock (this)
            {
                var result = _taskActions.Where(x => String.Compare(x.Name, taskName,true) == 0);

                if (result.Count() > 0)
                {
                    TaskAction task = result.First();
                    task.DefaultTimeInvokeCount = task.DefaultTimeInvokeCount + 1;
                    // Puts the changed copy back by building a new list; without this the new
                    // count would exist only in the local copy.
                    _taskActions = _taskActions.Select(x => x.Name == task.Name ? task : x).ToList();
                    WriteInvocationRegistryValues(task);
                }
            }
        }

        public void ResetDefaultInvokeCount(string taskName)
        {
            lock (this)
            {
                var result = _taskActions.Where(x => String.Compare(x.Name, taskName,true) == 0);
                if (result.Count() > 0)
                {
                    TaskAction task = result.First();
                    task.DefaultTimeInvokeCount = 0;
                    _taskActions = _taskActions.Select(x => x.Name == task.Name ? task : x).ToList();
                    WriteInvocationRegistryValues(task);
                }
            }
        }

        /// <summary>
        /// Unlike the invoke-count methods, this changes only the registry: the next-time value is
        /// removed and the default next time is written. The in-memory task keeps its old values
        /// until SyncTasks runs again.
        /// </summary>
        public void ResetToNextDefaultTime(string taskName,long nextValue )
        {
            lock (this)
            {
                var result = _taskActions.Where(x => String.Compare(x.Name, taskName,true) == 0);

                if (result.Count() > 0)
                {
                    TaskAction task = result.First();
                    task.DefaultNextWaitTime = nextValue;
                    DeleteNextTimeNode(task);
                    WriteDefaultNextTime(task);
                }
            }
        }

        /// <summary>
        /// Writes the new flags to the registry only; the in-memory task is not replaced, so
        /// GetTasks shows the new flags only after the next SyncTasks.
        /// </summary>
        public void UpdateTaskFlags(string taskName, int flags)
        {
            lock (this)
            {
                var result = _taskActions.Where(x => String.Compare(x.Name, taskName,true) == 0);

                if (result.Count() > 0)
                {
                    TaskAction task = result.First();
                    task.Flags = flags;
                    WriteFlags(task);
                }
            }
        }

        /// <summary>
        /// Stops the root monitor but keeps it, so Initialize can start it again later; Dispose
        /// instead releases it for good.
        /// </summary>
        public void Uninitialize()
        {
            Logger.Trace("TasksRegistry un-initialize");
            lock (this)
            {
                if (_taskAddDeletedMonitor != null)
                {
                    _taskAddDeletedMonitor.NotifyEvent -= TaskAddDeletedMonitor_NotifyEvent;
                    _taskAddDeletedMonitor.Stop();
                }

                ClearTaskMonitors();
                _inited = false;
            }
        }

        public void Dispose()
        {
            if (_taskAddDeletedMonitor != null)
            {
                _taskAddDeletedMonitor.Dispose();
                _taskAddDeletedMonitor = null;
            }

            ClearTaskMonitors();
            _inited = false;
        }

        private List<TaskAction> ReadTasksFromRegistry()
        {
            List<TaskAction> taskActions = new List<TaskAction>();
            var subKeys = RegistryHelper.GetRegistrySubKeys(Registry.CurrentUser, Constants.REGISTRY_PATH_MONITOR);
            // Every task subkey is read.
            if (subKeys.Length > 0)
            {
                foreach (var subKey in subKeys)
                {
                    taskActions.Add(ReadActionRegistryValues(subKey));
                }

                Logger.Trace("ReadTasksFromRegistry, tasks found in registry [count=" + subKeys.Length + ", firstname=" + subKeys[0] + "]");
            }
            else
            {
                Logger.Info("ReadTasksFromRegistry, no task found in registry");
            }
            return taskActions;
        }

        /// <summary>
        /// Reads all eight values of one task key in a single call and converts each by its runtime
        /// type. A missing value, or one of an unexpected type, falls back to null for the action,
        /// executable, times and feature, to an empty string for Params, and to 0 for the count and
        /// flags.
        /// </summary>
        private TaskAction ReadActionRegistryValues(string taskName)
        {
            List<string> names =
                new List<string>()
                {
                    Constants.REGISTRY_NAME_NAG_ACTION,
                    Constants.REGISTRY_NAME_NAG_TASK,
                    Constants.REGISTRY_NAME_NAG_TASK_PARAMS,
                    Constants.REGISTRY_NAME_NAG_NEXTTIME,
                    Constants.REGISTRY_NAME_NAG_INVOCATION,
                    Constants.REGISTRY_NAME_DEFAULT_NEXTTIME,
                    Constants.REGISTRY_NAME_FLAGS,
                    Constants.REGISTRY_NAME_FEATURE
                };

            var ret = RegistryHelper.ReadRegistryValues(Registry.CurrentUser, GetRegistryTaskSubpath(taskName), names);

            object regVal = null;
            ret.TryGetValue(Constants.REGISTRY_NAME_NAG_ACTION, out regVal);
            int? action = regVal is Int32 ? (int?) regVal : null;

            ret.TryGetValue(Constants.REGISTRY_NAME_NAG_TASK, out regVal);
            string taskExe = regVal != null ? regVal.ToString() : null;

            ret.TryGetValue(Constants.REGISTRY_NAME_NAG_TASK_PARAMS, out regVal);
            string taskParam = regVal != null ? regVal.ToString() : String.Empty;

            ret.TryGetValue(Constants.REGISTRY_NAME_NAG_NEXTTIME, out regVal);
            // Both next-time values accept 64-bit and 32-bit integers: an Int64 is used as is, an
            // Int32 such as 300 is widened to 300L, and anything else gives null.
            long? nextTime = regVal is Int64 ? (long?)regVal : null;
            if(!nextTime.HasValue)
            {
                nextTime = regVal is Int32 ? (long?)Convert.ToInt64(regVal) : null;
            }

            ret.TryGetValue(Constants.REGISTRY_NAME_DEFAULT_NEXTTIME, out regVal);
            long? nextDefaultTime = regVal is Int64 ? (long?)regVal : null;
            if (!nextDefaultTime.HasValue)
            {
                nextDefaultTime = regVal is Int32 ? (long?)Convert.ToInt64(regVal) : null;
            }

            ret.TryGetValue(Constants.REGISTRY_NAME_NAG_INVOCATION, out regVal);
            int invocationCount = regVal is Int32 ? (int) regVal : 0;

            ret.TryGetValue(Constants.REGISTRY_NAME_FLAGS, out regVal);
            int flags = regVal is Int32 ? (int) regVal : 0;

            ret.TryGetValue(Constants.REGISTRY_NAME_FEATURE, out regVal);
            string feature = regVal != null ? regVal.ToString() : null;

            return new TaskAction(taskName, action, nextTime, nextDefaultTime, taskExe, taskParam, invocationCount, flags, feature);
        }

        /// <summary>
        /// Each writer sends a one-entry dictionary for the task's subkey to
        /// RegistryHelper.WriteRegistryValues and returns its result; the update methods here
        /// ignore that result.
        /// </summary>
        private bool WriteInvocationRegistryValues(TaskAction task)
        {
            Dictionary<string, object> nameValues = new Dictionary<string, object>();
            nameValues.Add(Constants.REGISTRY_NAME_NAG_INVOCATION, task.DefaultTimeInvokeCount);

            return RegistryHelper.WriteRegistryValues(Registry.CurrentUser, GetRegistryTaskSubpath(task.Name), nameValues);
        }

        private bool WriteDefaultNextTime(TaskAction task)
        {
            Dictionary<string, object> nameValues = new Dictionary<string, object>();
            nameValues.Add(Constants.REGISTRY_NAME_DEFAULT_NEXTTIME, task.DefaultNextWaitTime);

            return RegistryHelper.WriteRegistryValues(Registry.CurrentUser, GetRegistryTaskSubpath(task.Name), nameValues);
        }

        private bool WriteFlags(TaskAction task)
        {
            Dictionary<string, object> nameValues = new Dictionary<string, object>();
            nameValues.Add(Constants.REGISTRY_NAME_FLAGS, task.Flags);

            return RegistryHelper.WriteRegistryValues(Registry.CurrentUser, GetRegistryTaskSubpath(task.Name), nameValues);
        }
        private bool WriteRegistryValue(TaskAction task, string keyName, object val)
        {
            Dictionary<string, object> nameValues = new Dictionary<string, object>();
            nameValues.Add(keyName, val);

            return RegistryHelper.WriteRegistryValues(Registry.CurrentUser, GetRegistryTaskSubpath(task.Name), nameValues);
        }

        private void DeleteNextTimeNode(TaskAction task)
        {
            RegistryHelper.RemoveRegistryKeyValue(Registry.CurrentUser, GetRegistryTaskSubpath(task.Name), Constants.REGISTRY_NAME_NAG_NEXTTIME);
        }

        private static string GetRegistryTaskSubpath(string taskName)
        {
            return Constants.REGISTRY_PATH_MONITOR + "\\\\" + taskName;
        }
    }
}
