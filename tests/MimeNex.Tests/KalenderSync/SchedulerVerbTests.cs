/*
 * Checks the "schedule", "update" and "cleanup" command-line verbs through the Task Scheduler
 * library. Each test points the TASKSCHEDULER_STORE environment variable at its own temporary file
 * and clears it afterwards. The schedule verb takes a user, a SID and an interval in minutes; the
 * task is named after the SID, and an interval of 0 removes it.
 */
using System;
using System.IO;
using System.Linq;
using MimeNex.KalenderSync;
using Microsoft.Win32.TaskScheduler;
using Xunit;

namespace MimeNex.Tests.KalenderSync
{
    [Collection("Host")]
    public class SchedulerVerbTests : IDisposable
    {
        /// <summary>
        /// The expected task name ends with the SID passed to the schedule verb.
        /// </summary>
        private const string TaskName = "heilpraxisLIFE-KalenderSync-S-1-5-21-1000";

        private readonly string store = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N") + ".xml");

        public SchedulerVerbTests()
        {
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", store);
        }

        public void Dispose()
        {
            // Cleared so that later tests in the same process do not look at the deleted file.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", null);
            File.Delete(store);
        }

        private static string[] TaskNames()
        {
            using (var taskService = new TaskService())
            {
                // Sorted so that comparisons do not depend on the order the store lists tasks in.
                return taskService.RootFolder.GetTasks().Select(x => x.Name).OrderBy(x => x).ToArray();
            }
        }

        [Fact]
        public void ScheduleRegistersUpdatesAndDeletesTheUsersTask()
        {
            AppLauncher.Run(new[] { "schedule", "praxis", "S-1-5-21-1000", "15" });

            using (var taskService = new TaskService())
            {
                var task = taskService.GetTask(TaskName);
                Assert.Equal(TimeSpan.FromMinutes(15), task.Definition.Triggers[0].Repetition.Interval);
                Assert.Equal("praxis", task.Definition.Principal.UserId);
                var action = (ExecAction)task.Definition.Actions[0];
                // The action must start this program with the synchronize verb.
                Assert.Equal(App.FullPath, action.Path);
                Assert.Equal("synchronize", action.Arguments);
            }

            AppLauncher.Run(new[] { "schedule", "praxis", "S-1-5-21-1000", "30" });

            // Scheduling again with the same SID updated the one task rather than adding a second.
            Assert.Equal(new[] { TaskName }, TaskNames());
            using (var scheduler = new Scheduler("praxis", "S-1-5-21-1000"))
            {
                Assert.Equal(TimeSpan.FromMinutes(30), scheduler.GetTaskInterval());
            }

            // An interval of 0 removes the task.
            AppLauncher.Run(new[] { "schedule", "praxis", "S-1-5-21-1000", "0" });

            Assert.Empty(TaskNames());
        }

        [Fact]
        public void UpdateKeepsSidNamedTasksAndCleanupDeletesAllOfTheProgram()
        {
            AppLauncher.Run(new[] { "schedule", "praxis", "S-1-5-21-1000", "15" });
            // A task of the old name form, which Mono cannot translate to a SID.
            using (var scheduler = new Scheduler("empfang", "empfang"))
            {
                scheduler.CreateOrUpdateTask(TimeSpan.FromMinutes(60));
            }
            using (var taskService = new TaskService())
            {
                // An unrelated task for the same user must survive both update and cleanup.
                taskService.RootFolder.RegisterTaskDefinition("Other", taskService.NewTask(), TaskCreation.CreateOrUpdate, "praxis", null, TaskLogonType.InteractiveToken, null);
            }

            AppLauncher.Run(new[] { "update" });

            Assert.Equal(new[] { "heilpraxisLIFE-KalenderSync-empfang", TaskName, "Other" }, TaskNames());

            // Cleanup removes every task of the program, whichever name form it has, and leaves
            // Other alone.
            AppLauncher.Run(new[] { "cleanup" });

            Assert.Equal(new[] { "Other" }, TaskNames());
        }
    }
}
