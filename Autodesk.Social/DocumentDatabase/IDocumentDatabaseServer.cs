/*
 * Contract for a server that lists, creates and deletes databases by name.
 */
namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDocumentDatabaseServer
    {
        IDocumentDatabaseCollection Databases { get; }

        void CreateDatabase(string databaseName);
        void DeleteDatabase(string databaseName);
        string Name { get; }
    }
}
