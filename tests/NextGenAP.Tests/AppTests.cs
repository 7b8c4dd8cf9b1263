/*
 * Checks two app helpers by their output alone: the text ErrorReport builds from a nested
 * exception, and the group descriptions the palette converter makes from a mixed list.
 */
using System;
using System.Linq;

using Dravevio.NextGenAP.App.Converters;
using Dravevio.NextGenAP.App.Diagnostics;

using Xunit;

namespace NextGenAP.Tests
{
    /// <summary>
    /// The app's error report and palette grouping.
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// Minimal IGrouped, so the converter can be fed groups and orders directly.
        /// </summary>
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
            // Each inner message follows on its own line after "---> ", outermost first.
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

            // Logic 2 appears twice and merges into one group of count 2, the plain string has no
            // group and is left out, and the groups come sorted by GroupOrder.
            Assert.Equal(new[] { "Arithmetic 1 1", "Logic 2 2", "Logic 3 1" }, groups.Select(g => $"{g.Name} {g.GroupOrder} {g.ItemsCount}"));
        }
    }
}
