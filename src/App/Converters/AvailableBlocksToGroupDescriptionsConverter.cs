/*
 * Summarizes a collection by bucketing its IGrouped items on each Group and GroupOrder pair,
 * counting each bucket, and ordering the summaries by GroupOrder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravevio.NextGenAP.App.Controls;

namespace Dravevio.NextGenAP.App.Converters
{
    public class AvailableBlocksToGroupDescriptionsConverter
    {
        public IEnumerable<GroupDescription> Convert(object value)
        {
            // OfType silently drops items that are not IGrouped, and the query only runs when the
            // result is enumerated.
            var descriptions = ((IEnumerable)value).OfType<IGrouped>()
                .GroupBy(x => new {x.Group, x.GroupOrder})
                .Select(x => new GroupDescription(x.Key.Group, x.Key.GroupOrder, x.Count()))
                .OrderBy(x=>x.GroupOrder);

            return descriptions;
        }
    }
}
