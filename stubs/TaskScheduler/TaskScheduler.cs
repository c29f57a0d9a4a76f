// Stand-in for the TaskScheduler library (namespace Microsoft.Win32.TaskScheduler). The Windows task
// scheduler is a host service that does not exist off Windows, so this is a plain replacement with only
// the members the program calls. It runs nothing: it keeps the registered tasks (name, state, description,
// user, triggers with their repetition, and actions) in an XML file, so that separate runs of the program
// see the same tasks. The file is the path in the environment variable TASKSCHEDULER_STORE if that is set,
// else TaskScheduler.xml in the folder of the entry assembly. A task is registered Ready and then has the
// state that the file gives it (for example state="Running").

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>
    /// The state of a registered task.
    /// </summary>
    public enum TaskState
    {
        Ready = 3,
        Running = 4
    }

    /// <summary>
    /// How a task definition is registered.
    /// </summary>
    public enum TaskCreation
    {
        /// <summary>Registers a new task or replaces the one of the same name.</summary>
        CreateOrUpdate = 6
    }

    /// <summary>
    /// How the task's user logs on.
    /// </summary>
    public enum TaskLogonType
    {
        /// <summary>Runs only while the user is logged on.</summary>
        InteractiveToken = 3
    }

    /// <summary>
    /// Access to the task store.
    /// </summary>
    public sealed class TaskService : IDisposable
    {
        private readonly TaskStore store = new TaskStore();

        /// <summary>
        /// The root folder, which holds all tasks.
        /// </summary>
        public TaskFolder RootFolder
        {
            get { return new TaskFolder(store); }
        }

        /// <summary>
        /// Returns the registered task of the given name, or null if there is none.
        /// </summary>
        public Task GetTask(string taskPath)
        {
            return store.Load().FirstOrDefault(t => t.Name == taskPath);
        }

        /// <summary>
        /// Returns a new, empty task definition to be registered through <see cref="TaskFolder.RegisterTaskDefinition"/>.
        /// </summary>
        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A folder of tasks.
    /// </summary>
    public sealed class TaskFolder
    {
        private readonly TaskStore store;

        internal TaskFolder(TaskStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// Returns the tasks as they are stored now; changing the store afterwards does not change the list.
        /// </summary>
        public List<Task> GetTasks()
        {
            return store.Load();
        }

        /// <summary>
        /// Deletes the task of the given name. A missing task is ignored; the program always passes false
        /// for <paramref name="exceptionOnNotExists"/>.
        /// </summary>
        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            List<Task> tasks = store.Load();
            int removed = tasks.RemoveAll(t => t.Name == name);
            if (removed == 0)
            {
                return;
            }
            store.Save(tasks);
        }

        /// <summary>
        /// Registers <paramref name="definition"/> under <paramref name="path"/>, with
        /// <paramref name="userId"/> as its principal's user, and returns the registered task.
        /// The password, logon type and security descriptor are not kept.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType,
            string userId, string password, TaskLogonType logonType, string sddl)
        {
            TaskDefinition stored = TaskStore.ReadDefinition(TaskStore.WriteDefinition(new XmlDocument(), definition));
            stored.Principal.UserId = userId;
            List<Task> tasks = store.Load();
            Task existing = tasks.FirstOrDefault(t => t.Name == path);
            var task = new Task(store, path, existing != null ? existing.State : TaskState.Ready, stored);
            if (existing != null)
            {
                tasks[tasks.IndexOf(existing)] = task;
            }
            else
            {
                tasks.Add(task);
            }
            store.Save(tasks);
            return task;
        }
    }

    /// <summary>
    /// A registered task.
    /// </summary>
    public sealed class Task
    {
        private readonly TaskStore store;

        internal Task(TaskStore store, string name, TaskState state, TaskDefinition definition)
        {
            this.store = store;
            Name = name;
            State = state;
            Definition = definition;
        }

        /// <summary>The task's name.</summary>
        public string Name { get; private set; }

        /// <summary>The state stored for the task; nothing runs here.</summary>
        public TaskState State { get; private set; }

        /// <summary>The task's definition; changes to it are kept by <see cref="RegisterChanges"/>.</summary>
        public TaskDefinition Definition { get; private set; }

        /// <summary>
        /// Writes the changed <see cref="Definition"/> back to the store.
        /// </summary>
        public void RegisterChanges()
        {
            List<Task> tasks = store.Load();
            tasks[tasks.FindIndex(t => t.Name == Name)] = this;
            store.Save(tasks);
        }
    }

    /// <summary>
    /// What a task is, when it runs and what it does.
    /// </summary>
    public sealed class TaskDefinition
    {
        internal TaskDefinition()
        {
            RegistrationInfo = new TaskRegistrationInfo();
            Principal = new TaskPrincipal();
            Triggers = new List<Trigger>();
            Actions = new List<Action>();
        }

        public TaskRegistrationInfo RegistrationInfo { get; private set; }

        public TaskPrincipal Principal { get; private set; }

        public List<Trigger> Triggers { get; private set; }

        public List<Action> Actions { get; private set; }
    }

    public sealed class TaskRegistrationInfo
    {
        public string Description { get; set; }
    }

    public sealed class TaskPrincipal
    {
        /// <summary>The user the task runs as.</summary>
        public string UserId { get; set; }
    }

    /// <summary>
    /// When a task starts.
    /// </summary>
    public abstract class Trigger
    {
        protected Trigger()
        {
            Repetition = new RepetitionPattern();
        }

        public DateTime StartBoundary { get; set; }

        /// <summary>How the task repeats after each start.</summary>
        public RepetitionPattern Repetition { get; private set; }
    }

    /// <summary>
    /// Starts a task every day at the time of its <see cref="Trigger.StartBoundary"/>.
    /// </summary>
    public sealed class DailyTrigger : Trigger
    {
    }

    public sealed class RepetitionPattern
    {
        /// <summary>Time between repeated starts.</summary>
        public TimeSpan Interval { get; set; }

        /// <summary>How long the repetition goes on after each start.</summary>
        public TimeSpan Duration { get; set; }
    }

    /// <summary>
    /// What a task does.
    /// </summary>
    public abstract class Action
    {
    }

    /// <summary>
    /// Runs a program.
    /// </summary>
    public sealed class ExecAction : Action
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; private set; }

        public string Arguments { get; private set; }

        public string WorkingDirectory { get; private set; }
    }

    /// <summary>
    /// The XML file that keeps the tasks.
    /// </summary>
    internal sealed class TaskStore
    {
        private const string StoreVariable = "TASKSCHEDULER_STORE";
        private const string DefaultFileName = "TaskScheduler.xml";

        private readonly string path;

        public TaskStore()
        {
            path = Environment.GetEnvironmentVariable(StoreVariable);
            if (string.IsNullOrEmpty(path))
            {
                Assembly entry = Assembly.GetEntryAssembly();
                string folder = entry != null
                    ? System.IO.Path.GetDirectoryName(entry.Location)
                    : AppDomain.CurrentDomain.BaseDirectory;
                path = System.IO.Path.Combine(folder, DefaultFileName);
            }
        }

        public List<Task> Load()
        {
            var tasks = new List<Task>();
            if (!File.Exists(path))
            {
                return tasks;
            }
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(path);
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var state = (TaskState)Enum.Parse(typeof(TaskState), element.GetAttribute("state"));
                tasks.Add(new Task(this, element.GetAttribute("name"), state, ReadDefinition(element["Definition"])));
            }
            return tasks;
        }

        public void Save(List<Task> tasks)
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("Tasks");
            document.AppendChild(root);
            foreach (Task task in tasks)
            {
                XmlElement element = document.CreateElement("Task");
                element.SetAttribute("name", task.Name);
                element.SetAttribute("state", task.State.ToString());
                element.AppendChild(WriteDefinition(document, task.Definition));
                root.AppendChild(element);
            }
            document.Save(path);
        }

        internal static XmlElement WriteDefinition(XmlDocument document, TaskDefinition definition)
        {
            XmlElement element = document.CreateElement("Definition");
            SetOptional(element, "description", definition.RegistrationInfo.Description);
            SetOptional(element, "userId", definition.Principal.UserId);
            foreach (Trigger trigger in definition.Triggers)
            {
                XmlElement triggerElement = document.CreateElement("DailyTrigger");
                triggerElement.SetAttribute("startBoundary",
                    XmlConvert.ToString(trigger.StartBoundary, XmlDateTimeSerializationMode.RoundtripKind));
                triggerElement.SetAttribute("interval", trigger.Repetition.Interval.ToString("c", CultureInfo.InvariantCulture));
                triggerElement.SetAttribute("duration", trigger.Repetition.Duration.ToString("c", CultureInfo.InvariantCulture));
                element.AppendChild(triggerElement);
            }
            foreach (ExecAction exec in definition.Actions)
            {
                XmlElement actionElement = document.CreateElement("ExecAction");
                SetOptional(actionElement, "path", exec.Path);
                SetOptional(actionElement, "arguments", exec.Arguments);
                SetOptional(actionElement, "workingDirectory", exec.WorkingDirectory);
                element.AppendChild(actionElement);
            }
            return element;
        }

        internal static TaskDefinition ReadDefinition(XmlElement element)
        {
            var definition = new TaskDefinition();
            definition.RegistrationInfo.Description = GetOptional(element, "description");
            definition.Principal.UserId = GetOptional(element, "userId");
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "DailyTrigger")
                {
                    var trigger = new DailyTrigger
                    {
                        StartBoundary = XmlConvert.ToDateTime(child.GetAttribute("startBoundary"), XmlDateTimeSerializationMode.RoundtripKind)
                    };
                    trigger.Repetition.Interval = TimeSpan.ParseExact(child.GetAttribute("interval"), "c", CultureInfo.InvariantCulture);
                    trigger.Repetition.Duration = TimeSpan.ParseExact(child.GetAttribute("duration"), "c", CultureInfo.InvariantCulture);
                    definition.Triggers.Add(trigger);
                }
                else if (child.Name == "ExecAction")
                {
                    definition.Actions.Add(new ExecAction(GetOptional(child, "path"), GetOptional(child, "arguments"),
                        GetOptional(child, "workingDirectory")));
                }
            }
            return definition;
        }

        private static void SetOptional(XmlElement element, string name, string value)
        {
            if (value != null)
            {
                element.SetAttribute(name, value);
            }
        }

        private static string GetOptional(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }
    }
}
