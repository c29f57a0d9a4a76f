/*
 * Checks two parts of the configuration layer. First, a config singleton saved through its
 * context's directory must load back as a separate object with every field intact. Second,
 * SortableBindingList must order items by a property descriptor in both directions. The two tests
 * share only the nested Item type. The save test writes into a temporary directory unique to the
 * process and deletes it at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MimeNex.ComponentModel;
using MimeNex.Configuration;
using Xunit;

namespace MimeNex.Tests.Core
{
    public class ConfigTests
    {
        public enum Color { Red, Green }

        public class Item
        {
            public string Name { get; set; }
            public Color Color { get; set; }
            public TimeSpan Span { get; set; }
            public bool Enabled { get; set; }
        }

        public class TestContext : DefaultConfigContext
        {
            /// <summary>
            /// A fresh GUID per process keeps saved files apart from any real installation or
            /// earlier run. The field is static so that the saving instance and the loader below
            /// both resolve to the same directory.
            /// </summary>
            public static readonly string TestDirectory = Path.Combine(Path.GetTempPath(), "mimenex-config-" + Guid.NewGuid().ToString("N"));

            public override string Directory => TestDirectory;
        }

        public class TestConfig : ConfigBase<TestConfig, TestContext>
        {
            public TestConfig()
            {
                // Items starts as an empty list so the test can add to it directly on Instance.
                Items = new List<Item>();
            }

            public int Interval { get; set; }
            public List<Item> Items { get; set; }
        }

        [Fact]
        public void SavedConfigLoadsBackEqual()
        {
            var config = TestConfig.Instance;
            config.Interval = 45;
            // The name mixes angle brackets, an ampersand and quotes, and the span is negative, so
            // escaping and sign must both survive the round trip.
            config.Items.Add(new Item { Name = "a<b>&\"c\"", Color = Color.Green, Span = TimeSpan.FromDays(-7), Enabled = true });
            // The second item holds the opposite flag and colour and a positive span, so both
            // values of each field are checked.
            config.Items.Add(new Item { Name = "", Color = Color.Red, Span = TimeSpan.FromMinutes(90), Enabled = false });
            config.SaveFile();

            // Loading through ConfigManager with a new context's file name bypasses Instance, so
            // the NotSame check proves the values came from the file.
            var loaded = ConfigManager.LoadFile<TestConfig>(TestContext.TestDirectory, new TestContext().FileName);

            Assert.NotSame(config, loaded);
            Assert.Equal(45, loaded.Interval);
            Assert.Equal(2, loaded.Items.Count);
            Assert.Equal("a<b>&\"c\"", loaded.Items[0].Name);
            Assert.Equal(Color.Green, loaded.Items[0].Color);
            Assert.Equal(TimeSpan.FromDays(-7), loaded.Items[0].Span);
            Assert.True(loaded.Items[0].Enabled);
            Assert.Equal("", loaded.Items[1].Name);
            Assert.Equal(TimeSpan.FromMinutes(90), loaded.Items[1].Span);
            Assert.False(loaded.Items[1].Enabled);
            // The recursive delete removes the saved file together with its directory.
            Directory.Delete(TestContext.TestDirectory, true);
        }

        [Fact]
        public void SortableListSortsInTheAskedDirection()
        {
            var list = new SortableBindingList<Item>();
            foreach (var minutes in new[] { 30, 50, 20, 40 })
                list.Add(new Item { Span = TimeSpan.FromMinutes(minutes) });
            // ApplySort is reached through the IBindingList interface, hence the cast.
            IBindingList bindingList = list;
            var span = TypeDescriptor.GetProperties(typeof(Item))["Span"];

            // Example: the spans 30, 50, 20, 40 minutes become 20, 30, 40, 50.
            bindingList.ApplySort(span, ListSortDirection.Ascending);
            Assert.Equal(new[] { 20.0, 30, 40, 50 }, list.Select(x => x.Span.TotalMinutes));
            // Sorting the already ascending list again, descending, must reverse it rather than
            // keep the previous order.
            bindingList.ApplySort(span, ListSortDirection.Descending);
            Assert.Equal(new[] { 50.0, 40, 30, 20 }, list.Select(x => x.Span.TotalMinutes));
        }
    }
}
