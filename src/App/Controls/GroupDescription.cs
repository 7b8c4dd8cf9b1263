namespace Dravevio.NextGenAP.App.Controls
{
    /// <summary>
    /// A helper class - allows to specify a name and order for a group level.
    /// </summary>
    public class GroupDescription
    {
        public string Name { get; set; }
        public int GroupOrder { get; set; }
        public int ItemsCount { get; set; }

        /// <summary>
        /// Stores the arguments as given, with no null or range checks on any of them.
        /// </summary>
        public GroupDescription(string name, int groupOrder, int itemsCount)
        {
            Name = name;
            GroupOrder = groupOrder;
            ItemsCount = itemsCount;
        }
    }
}
