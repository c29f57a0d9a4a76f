using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class ControlExtensionsTests
    {
        [Fact]
        public void BoundListsSelectByKeyAndShowTheValues()
        {
            UiThread.Run(() =>
            {
                using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) })
                {
                    var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    var listBox = new ListBox { Top = 40 };
                    form.Controls.Add(comboBox);
                    form.Controls.Add(listBox);
                    form.Show();

                    comboBox.BindSource(new Dictionary<int, string> { { 3, "Meier, Anna" }, { 0, "Kein Therapeut" } });
                    comboBox.SelectedValue = 0;
                    Assert.Equal("Kein Therapeut", comboBox.Text);
                    Assert.Equal(0, (int)comboBox.SelectedValue);

                    // Binding again shows the new entries and keeps selection by key working.
                    var first = new object();
                    var second = new object();
                    var entries = new Dictionary<object, string> { { first, "Erste" } };
                    listBox.BindSource(entries);
                    entries.Add(second, "Zweite");
                    Assert.Single(listBox.Items);
                    listBox.BindSource(entries);
                    listBox.SelectedValue = second;
                    Assert.Equal(2, listBox.Items.Count);
                    Assert.Same(second, listBox.SelectedValue);
                    Assert.Equal("Zweite", listBox.Text);
                }
            });
        }

        [Fact]
        public void CallRunsOnTheThreadOfTheControl()
        {
            var control = UiThread.Run(() =>
            {
                var created = new Control();
                created.CreateControl();
                return created;
            });
            int uiThreadId = UiThread.Run(() => Thread.CurrentThread.ManagedThreadId);
            try
            {
                int calledOn = 0;
                control.Call(() => calledOn = Thread.CurrentThread.ManagedThreadId);
                Assert.Equal(uiThreadId, calledOn);
                Assert.NotEqual(uiThreadId, Thread.CurrentThread.ManagedThreadId);
            }
            finally
            {
                UiThread.Run(() => control.Dispose());
            }
        }

        [Fact]
        public void DelayTimerRunsOnlyTheLatestActionOnceAfterTheDelay()
        {
            var runs = new List<string>();
            var delayTimer = UiThread.Run(() => new DelayTimer());
            try
            {
                UiThread.Run(() =>
                {
                    delayTimer.Start(100, () => runs.Add("erste"));
                    delayTimer.Start(100, () => runs.Add("zweite"));
                    Assert.Empty(runs);
                });
                UiThread.WaitUntil(() => runs.Count > 0, "the action runs");
                Thread.Sleep(300);
                Assert.Equal(new[] { "zweite" }, UiThread.Run(() => runs.ToArray()));

                // A stopped timer runs nothing.
                UiThread.Run(() =>
                {
                    delayTimer.Start(50, () => runs.Add("gestoppt"));
                    delayTimer.Stop();
                });
                Thread.Sleep(300);
                Assert.Equal(new[] { "zweite" }, UiThread.Run(() => runs.ToArray()));
            }
            finally
            {
                UiThread.Run(() => delayTimer.Dispose());
            }
        }
    }
}
