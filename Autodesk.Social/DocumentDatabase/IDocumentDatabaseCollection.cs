/*
 * A queryable set of databases that can be narrowed to one name.
 */
using System.Linq;

namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDocumentDatabaseCollection : IQueryable<IDocumentDatabase>
    {
        IDocumentDatabaseCollection WithName(string databaseName);
    }
}
