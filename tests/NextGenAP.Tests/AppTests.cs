using System;
using System.Linq;

using Core.Lib.Localization;

using Dravevio.NextGenAP.App;
using Dravevio.NextGenAP.App.Converters;
using Dravevio.NextGenAP.App.Diagnostics;
using Dravevio.NextGenAP.App.ErrorHandling;
using Dravevio.Tools.Common.Localization;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The app's error report, palette grouping, version and English texts.
    /// </summary>
    public class AppTests
    {
        private class Item : IGrouped
        {
            public string Group { get; set; }

            public int GroupOrder { get; set; }
        }

        [Fact]
        public void ErrorReportNamesTheAppAndChainsInnerMessages()
        {
            var error = new Exception("outer", new InvalidOperationException("middle", new Exception("inner")));

            var text = new ErrorReport("Error", error, "NextGenAP", "2.6.0").ToString();

            Assert.StartsWith("NextGenAP Version 2.6.0", text);
            Assert.Contains("Message: outer\r\n---> middle\r\n---> inner", text);
        }

        [Fact]
        public void GroupDescriptionsCountTheItemsPerGroupInGroupOrder()
        {
            var items = new object[]
            {
                new Item { Group = "Logic", GroupOrder = 2 }, new Item { Group = "Arithmetic", GroupOrder = 1 },
                new Item { Group = "Logic", GroupOrder = 2 }, "not grouped", new Item { Group = "Logic", GroupOrder = 3 }
            };

            var groups = new AvailableBlocksToGroupDescriptionsConverter().Convert(items);

            Assert.Equal(new[] { "Arithmetic 1 1", "Logic 2 2", "Logic 3 1" }, groups.Select(g => $"{g.Name} {g.GroupOrder} {g.ItemsCount}"));
        }

        [Fact]
        public void GetVersionGivesTheAssemblyFileVersion()
        {
            // The test project sets FileVersion 9.8.7.6 (its AssemblyVersion stays 1.0.0.0).
            Assert.Equal("9.8.7.6", typeof(AppTests).Assembly.GetVersion());
        }

        [Fact]
        public void AppAssemblyGivesItsEnglishTexts()
        {
            ResourceRegistry.RegisterAssembly(typeof(Constants).Assembly);

            Assert.Equal("The checksum of the program does not match: the program is damaged.", new LocalizationProvider().GetString("MainViewModelProgramChecksumMismatch"));
        }
    }
}
