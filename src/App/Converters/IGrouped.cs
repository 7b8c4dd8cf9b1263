/*
 * Gives an item a group name and that group's order number.
 */
namespace Dravevio.NextGenAP.App.Converters
{
	public interface IGrouped
	{
		string Group { get;}
        int GroupOrder { get; }
    }
}
