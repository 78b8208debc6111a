/*
 * Supplies the database name and server that document database access uses.
 */
namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDatabaseSettings
    {
        string DatabaseName { get; }
        string DocumentDatabaseServer { get; }
    }
}
