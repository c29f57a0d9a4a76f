/*
 * Checks that RunSingle refuses a nested second run while the first holds the instance mutex. Also
 * checks that Run reports a thrown exception by returning false and writing it to the log file.
 */
using System;
using System.IO;
using Xunit;

namespace MimeNex.Tests.Core
{
    public class AppTests
    {
        [Fact]
        public void RunSingleRunsOneInstanceAtATime()
        {
            var outer = false;
            var inner = false;
            var innerResult = true;

            Assert.True(App.RunSingle(() =>
            {
                outer = true;
                // Inside the outer action the mutex already exists, so this call returns false
                // without running.
                innerResult = App.RunSingle(() => inner = true);
            }));

            Assert.True(outer);
            Assert.False(inner);
            Assert.False(innerResult);
            // Once the first instance has ended, the next one runs.
            Assert.True(App.RunSingle(() => inner = true));
            Assert.True(inner);
        }

        [Fact]
        public void RunLogsTheFailure()
        {
            var message = "failure " + Guid.NewGuid();

            Assert.False(App.Run(() => { throw new InvalidOperationException(message); }));

            Assert.Contains(message, File.ReadAllText(Log.FilePath));
        }
    }
}
