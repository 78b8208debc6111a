/*
 * Wraps a queryable sequence of databases so it can be filtered by name and enumerated; its
 * IQueryable members forward to the wrapped sequence, so further LINQ builds on the same query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    internal class DocumentDatabaseCollection : IDocumentDatabaseCollection
    {
        private readonly IQueryable<IDocumentDatabase> _databases;

        public DocumentDatabaseCollection(IQueryable<IDocumentDatabase> databases)
        {
            _databases = databases;
        }

        public IDocumentDatabaseCollection WithName(string databaseName)
        {
            // Exact, case-sensitive match; the filter is deferred and a new collection is
            // returned, leaving this one unchanged.
            return new DocumentDatabaseCollection(_databases.Where(d => d.Name == databaseName));
        }

        public Expression Expression { get { return _databases.Expression; } }
        public Type ElementType { get { return _databases.ElementType; } }
        public IQueryProvider Provider { get { return _databases.Provider; } }

        public IEnumerator<IDocumentDatabase> GetEnumerator()
        {
            return _databases.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
