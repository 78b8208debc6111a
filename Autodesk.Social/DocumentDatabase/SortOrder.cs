/*
 * Sort direction for queries and paging.
 */
namespace Autodesk.Social.DocumentDatabase
{
    public enum SortOrder
    {
        /// <summary>
        /// Descending is 0, so a SortOrder left at its default value sorts descending.
        /// </summary>
        Descending = 0,
        Ascending = 1
    }
}
