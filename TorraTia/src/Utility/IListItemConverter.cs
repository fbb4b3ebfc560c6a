/*
 * Converts list items between a master list and a target list, both ways.
 */
namespace TorraTia.Utility
{
    public interface IListItemConverter
    {
        object Convert(object masterListItem);

        object ConvertBack(object targetListItem);
    }
}
