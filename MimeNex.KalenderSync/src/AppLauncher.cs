/*
 * Dispatches the command line: with no arguments it opens the licensed main window, and otherwise
 * the first argument selects a synchronize, schedule, cleanup or update run. Synchronization goes
 * from a Synchronize overload into SynchronizeInterface, which builds a calendar provider, field
 * manager and Synchronizer from one InterfaceConfig and picks the date window. Both Synchronize
 * overloads and EraseDuplicates do their work inside a FileLock on the same KalenderSync.lock path
 * in the database directory. Schedule, CleanUp and Update drive Scheduler instead.
 */
using MimeNex.Licensing;
using MimeNex.Scheduling.ICalendar;
using MimeNex.Windows.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MimeNex.KalenderSync
{
    internal static class AppLauncher
    {
        public static void Run(string[] args)
        {
            // The file and version check runs before anything else; with arguments a failed check
            // returns silently, and only a start with no arguments shows the error box.
            if (!HeilpraxisLife.CheckFiles(new Version("17.5.1")))
            {
                if (args.Length == 0)
                {
                    MessageBox.Show("Es wird mindestens heilpraxisLIFE Version 17.5.1 benötigt.\r\nDas Modul muss im Verzeichnis von heilpraxisLIFE installiert sein.", "Fehler - " + App.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }

                return;
            }

            if (args.Length == 0)
            {
                WindowApp.License = LicenseBase<License, LicenseContext>.Instance;
                WindowApp.RunSingle(AppScope.Session, "", WindowApp.PromptForLicense(() => new MainWindow()));

                return;
            }

            // Commands are compared after ToLower, so case does not matter; an unknown command, or
            // schedule with fewer than four arguments, matches no branch and Run simply returns.
            if (args[0].ToLower() == "synchronize")
            {
                App.RunSingle(delegate()
                {
                    Synchronize();
                });

                return;
            }

            if (args[0].ToLower() == "schedule" && args.Length >= 4)
            {
                App.Run(delegate()
                {
                    // Int32.Parse throws on a non-numeric interval, and an interval of 0 or less
                    // deletes the scheduled task instead of creating one.
                    Schedule(args[1], args[2], Int32.Parse(args[3]));
                });

                return;
            }

            if (args[0].ToLower() == "cleanup")
            {
                App.Run(delegate()
                {
                    CleanUp();
                });

                return;
            }

            if (args[0].ToLower() == "update")
            {
                App.Run(delegate()
                {
                    Update();
                });

                return;
            }
        }


        public static void EraseDuplicates(InterfaceConfig interfaceConfig)
        {
            using (new FileLock(Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), "KalenderSync.lock")))
            using (DuplicateEraser eraser = new DuplicateEraser(CalendarProviderFactory.Create(interfaceConfig), interfaceConfig.TherapistId, interfaceConfig.Id))
            {
                DateTime now = DateTime.Now.Date;
                // The window is today's midnight plus the interface offsets, built the same way as
                // in a licensed synchronization; DuplicateEraser widens it further.
                eraser.EraseDuplicates(new DateTimePeriod(now + interfaceConfig.StartTimeSpan, now + interfaceConfig.EndTimeSpan, true));
            }
        }


        public static void Synchronize()
        {
            Dictionary<Int32, String> therapists = HeilpraxisLife.LoadTherapists();
            // Key 0 lets interfaces without a therapist pass the check below, and interfaces whose
            // therapist ID is neither loaded nor 0 are skipped unreported; Add throws if
            // LoadTherapists already returned key 0.
            therapists.Add(0, "Kein Therapeut");

            Dictionary<InterfaceType, String> interfaceTypes = new Dictionary<InterfaceType, String>
            {
                { InterfaceType.GoogleCalDav, "Google Kalender" },
                { InterfaceType.TerminlandCalDav, "Terminland" },
                { InterfaceType.CalDav, "CalDAV-Server" },
                { InterfaceType.Ics, "iCalendar-Datei (*.ics)" },
            };

            List<String> failedInterfaceTypes = new List<String>();

            // This using has no braces, so the lock covers only the loop and is released before
            // the collected failures are thrown.
            using (new FileLock(Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), "KalenderSync.lock")))
            foreach (InterfaceConfig interfaceConfig in Config.Instance.InterfaceConfigs)
            {
                if (!interfaceConfig.Enabled)
                {
                    continue;
                }

                if (!therapists.ContainsKey(interfaceConfig.TherapistId))
                {
                    continue;
                }

                // A failing interface does not stop the loop; its therapist name and interface
                // label are collected, and the label lookup requires Type to be one of the four
                // mapped values.
                if (!SynchronizeInterface(interfaceConfig))
                {
                    failedInterfaceTypes.Add(String.Format("{0} ({1})", therapists[interfaceConfig.TherapistId], interfaceTypes[interfaceConfig.Type]));
                }
            }

            if (failedInterfaceTypes.Count > 0)
            {
                throw new SynchronizationException(failedInterfaceTypes);
            }
        }


        public static void Synchronize(InterfaceConfig interfaceConfig, DateTimePeriod limitPeriod = null, Boolean withoutGlobalState = false)
        {
            using (new FileLock(Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), "KalenderSync.lock")))
            {
                if (!SynchronizeInterface(interfaceConfig, limitPeriod, withoutGlobalState))
                {
                    // Unlike the parameterless overload, this exception carries no interface
                    // details; the cause is only in the log written by SynchronizeInterface.
                    throw new SynchronizationException();
                }
            }
        }


        private static Boolean SynchronizeInterface(InterfaceConfig interfaceConfig, DateTimePeriod limitPeriod = null, Boolean withoutGlobalState = false)
        {
            try
            {
                // Provider and synchronizer creation sit inside the try, so their exceptions also
                // end up logged with a false result instead of propagating.
                CalendarProvider calendarProvider = CalendarProviderFactory.Create(interfaceConfig);
                FieldManager fieldManager = new FieldManager(interfaceConfig.SummaryPattern, interfaceConfig.LocationPattern, interfaceConfig.DescriptionPattern);

                using (Synchronizer synchronizer = new Synchronizer(calendarProvider, interfaceConfig.Mode, fieldManager, interfaceConfig.TherapistId, interfaceConfig.Id))
                {
                    DateTime now = DateTime.Now.Date;

                    if (!LicenseBase<License, LicenseContext>.Instance.IsValid())
                    {
                        // Without a valid license any passed limitPeriod is replaced by a fixed
                        // window from seven days before today's midnight to the next midnight,
                        // eight days in all.
                        limitPeriod = new DateTimePeriod(now.AddDays(-7), now.AddDays(1), true);
                    }
                    else if (limitPeriod == null)
                    {
                        // A licensed run without an explicit window uses the interface offsets
                        // from today's midnight; StartTimeSpan of -30 days and EndTimeSpan of 90
                        // days give 30 days back through 90 days ahead.
                        limitPeriod = new DateTimePeriod(now + interfaceConfig.StartTimeSpan, now + interfaceConfig.EndTimeSpan, true);
                    }

                    synchronizer.Synchronize(limitPeriod, withoutGlobalState);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(typeof(Program), String.Format("The synchronization failed. (therapist ID: {0})", interfaceConfig.TherapistId), ex);
            }

            return false;
        }


        private static void Schedule(String userName, String userSid, Int32 intervalInMinutes)
        {
            using (Scheduler scheduler = new Scheduler(userName, userSid))
            {
                if (intervalInMinutes > 0)
                {
                    scheduler.CreateOrUpdateTask(TimeSpan.FromMinutes(intervalInMinutes));
                }
                else
                {
                    scheduler.DeleteTask();
                }
            }
        }


        private static void CleanUp()
        {
            // CleanUp and Update both wait for running tasks before deleting or renaming scheduled
            // tasks.
            Scheduler.WaitForRunningTasks();
            Scheduler.DeleteAllTasks();
        }


        private static void Update()
        {
            Scheduler.WaitForRunningTasks();
            Scheduler.FixAllTaskNames();
        }
    }
}
