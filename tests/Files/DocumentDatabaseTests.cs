/*
 * Creates a throwaway database for each test on the configured document server. It checks revision
 * handling, multi-field queries with sorting and paging, and the error for an unreachable server.
 * NewDatabase comes before any document work, and each call gives a uniquely named database, so
 * tests never share documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Social.DocumentDatabase;
using Autodesk.Social.DocumentDatabase.Couch;
using Xunit;

namespace Tests.Files
{
    // The document database the Files service keeps its records in, on the pouchdb-server that
    // test.sh runs (appSettings DocumentDatabaseServer).
    public class DocumentDatabaseTests
    {
        static readonly DocumentDatabaseFactory Factory = new DocumentDatabaseFactory();

        static IDocumentDatabase NewDatabase()
        {
            // The empty argument leaves the server address to configuration, unlike the explicit
            // address in the unreachable-server test.
            var server = Factory.GetServer("");
            // The "N" format gives 32 lowercase hex digits with no hyphens, keeping the database
            // name to letters, digits and hyphens.
            string name = "files-test-" + Guid.NewGuid().ToString("N");
            server.CreateDatabase(name);
            return server.Databases.WithName(name).Single();
        }

        [Fact]
        public void StaleRevision_IsStillFoundByIdAndRevision_ButReviseAndDeleteGiveBadRevision()
        {
            var db = NewDatabase();
            var created = db.CreateDocument(new { Name = "a" }, new Dictionary<string, object> { { "type", "T" } });
            var query = new QueryFactory().CreateByDocumentIdAndRevisionQuery(created.Id, created.Revision);
            var current = query.Execute(db, null).Single();
            // Clone keeps the old revision, so once current is revised this copy is stale.
            var stale = current.Clone();

            current.ReviseDocument(new { Name = "b" }, null);
            Assert.NotEqual(created.Revision, current.Revision);
            // Querying by the original id and revision still finds that revision after the update.
            Assert.Equal(created.Revision, query.Execute(db, null).Single().Revision);
            Assert.Throws<BadRevisionException>(() => stale.ReviseDocument(new { Name = "c" }, null));
            Assert.Throws<BadRevisionException>(() => stale.Delete());

            current.Delete();
            // After the delete, the query by id returns nothing.
            Assert.Empty(new QueryFactory().CreateByDocumentIdQuery(created.Id).Execute(db, null));
        }

        [Fact]
        public void MultipleFieldQuery_MatchesOnlyDocumentsWithEveryValue_AndPages()
        {
            var db = NewDatabase();
            db.CreateDocument(new Dictionary<string, object> { { "a", "1" }, { "b", "x" }, { "n", 3 } });
            db.CreateDocument(new Dictionary<string, object> { { "a", "1" }, { "b", "x" }, { "n", 1 } });
            db.CreateDocument(new Dictionary<string, object> { { "a", "1" }, { "b", "y" }, { "n", 2 } });
            // Only the first two documents have both a=1 and b=x.
            var query = new QueryFactory().CreateMultipleFieldQuery(new Dictionary<string, object> { { "a", "1" }, { "b", "x" } });

            Assert.Equal(2, query.Execute(db, null).Count());
            // Sorted by n descending, the matches are 3 then 1. StartIndex 1 with one item per
            // page skips the 3 and returns n=1.
            var page = new PagingAndSortingInfo { SortField = "n", SortOrder = SortOrder.Descending, StartIndex = 1, ItemsPerPage = 1 };
            Assert.Equal(1, Assert.Single(query.Execute(db, page)).Fields["n"]);
        }

        [Fact]
        public void UnreachableServer_GivesDatabaseServerNotAvailable()
        {
            // Nothing listens on port 1, so the request that Count forces on Databases fails with
            // this exception.
            Assert.Throws<DatabaseServerNotAvailableException>(() => Factory.GetServer("http://127.0.0.1:1/").Databases.Count());
        }
    }
}
