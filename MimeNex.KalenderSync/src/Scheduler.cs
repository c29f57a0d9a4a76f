/*
 * Manages Windows scheduled tasks that rerun this program with the "synchronize" argument. Each
 * user's task is named with a shared prefix plus the user's SID. An older scheme used the user
 * name instead, so GetTask falls back to that name and FixAllTaskNames migrates such tasks. The
 * static methods act on all prefixed tasks in the root folder; an instance owns one TaskService
 * and must be disposed.
 */
using MimeNex.Core;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32.TaskScheduler;
using System.Security.Principal;




namespace MimeNex.KalenderSync
{

class Scheduler: IDisposable
{
	private const string GlobalTaskName = "heilpraxisLIFE-KalenderSync";
	private TaskService taskService;
	private string oldTaskName;
	private string taskName;
	private string userName;

	public static void WaitForRunningTasks()
	{
		using (TaskService taskService = new TaskService()) {
			// Polls every half second, with no time limit, until no prefixed task is running.
			while (true) {
				bool wait = false;
				foreach (Task task in taskService.RootFolder.GetTasks()) {
					if (task.Name.StartsWith(GlobalTaskName) && task.State == TaskState.Running) {
						wait = true;
						break;
					}
				}
				if (!wait) {
					break;
				}
				Thread.Sleep(500);
			}
		}
	}

	public static void DeleteAllTasks()
	{
		using (TaskService taskService = new TaskService()) {
			foreach (Task task in taskService.RootFolder.GetTasks()) {
				if (task.Name.StartsWith(GlobalTaskName)) {
					taskService.RootFolder.DeleteTask(task.Name, false);
				}
			}
		}
	}

	public static void FixAllTaskNames()
	{
		using (TaskService taskService = new TaskService()) {
			foreach (Task task in taskService.RootFolder.GetTasks()) {
				// Names of the form prefix-S-1-… are already SID-based and are skipped.
				if (task.Name.StartsWith(GlobalTaskName) && !task.Name.StartsWith(GlobalTaskName + "-S-1-")) {
					try {
						string userId = task.Definition.Principal.UserId;
						if (!string.IsNullOrEmpty(userId)) {
							string userSid = ((SecurityIdentifier)new NTAccount(userId).Translate(typeof(SecurityIdentifier))).ToString();
							string taskName = GlobalTaskName + "-" + userSid;
							// The new task is registered before the old one is deleted, and any
							// failure is swallowed, so a task that cannot be migrated keeps its
							// old name.
							taskService.RootFolder.RegisterTaskDefinition(taskName, task.Definition, TaskCreation.CreateOrUpdate, userId, null, TaskLogonType.InteractiveToken, null);
							taskService.RootFolder.DeleteTask(task.Name, false);
						}
					} catch {
					}
				}
			}
		}
	}

	public Scheduler(string userName, string userSid)
	{
		taskService = new TaskService();
		// Each run of characters other than ASCII letters and digits becomes one hyphen, so
		// "DOM\a.b" gives the suffix "DOM-a-b".
		oldTaskName = GlobalTaskName + "-" + Regex.Replace(userName, "[^a-zA-Z0-9]+", "-");
		taskName = GlobalTaskName + "-" + userSid;
		this.userName = userName;
	}

	public void Dispose()
	{
		taskService.Dispose();
	}

	public TimeSpan GetTaskInterval()
	{
		Task task = GetTask();
		// Reads the first trigger's repetition interval, or zero when no task exists under either
		// name.
		return task != null ? task.Definition.Triggers[0].Repetition.Interval : TimeSpan.Zero;
	}

	public void CreateOrUpdateTask(TimeSpan interval)
	{
		if (!UpdateTask(interval)) {
			// An existing task keeps its current name, even a legacy one; only a missing task is
			// created under the SID-based name.
			CreateTask(interval);
		}
	}

	private void CreateTask(TimeSpan interval)
	{
		// A daily trigger starting at today's midnight repeats every interval for one day, so runs
		// occur all day, every day.
		DailyTrigger trigger = new DailyTrigger { StartBoundary = DateTime.Today };
		trigger.Repetition.Duration = TimeSpan.FromDays(1);
		trigger.Repetition.Interval = interval;
		TaskDefinition task = taskService.NewTask();
		task.RegistrationInfo.Description = "Führt periodisch das Modul KalenderSync für heilpraxisLIFE aus.";
		task.Triggers.Add(trigger);
		task.Actions.Add(new ExecAction(App.FullPath, "synchronize", App.Directory));
		taskService.RootFolder.RegisterTaskDefinition(taskName, task, TaskCreation.CreateOrUpdate, userName, null, TaskLogonType.InteractiveToken, null);
	}

	private bool UpdateTask(TimeSpan interval)
	{
		Task task = GetTask();
		if (task != null) {
			task.Definition.Triggers[0].Repetition.Interval = interval;
			task.RegisterChanges();
			return true;
		}
		return false;
	}

	public void DeleteTask()
	{
		try {
			taskService.RootFolder.DeleteTask(taskName, false);
			taskService.RootFolder.DeleteTask(oldTaskName, false);
		} catch (Exception ex) {
			Log.Error(this, "Deletion of scheduled task failed.", ex);
		}
	}

	private Task GetTask()
	{
		Task task = taskService.GetTask(taskName);
		if (task == null) {
			task = taskService.GetTask(oldTaskName);
		}
		return task;
	}
}

} // namespace
