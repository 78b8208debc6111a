using System;
using System.Collections.Generic;

namespace Autodesk.Social.DocumentDatabase
{
    /// <summary>
    /// Value equality on Id and Revision, using ordinal string comparison, where null equals null.
    /// </summary>
    public struct DocumentCreationInfo
    {
        public string Id { get; set; }
        public string Revision { get; set; }

        #region Equality Members

        /// <summary>
        /// Null or any other boxed type compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DocumentCreationInfo))
            {
                return false;
            }
            return Equals((DocumentCreationInfo) obj);
        }

        public bool Equals(DocumentCreationInfo other)
        {
            return Id == other.Id &&
                   Revision == other.Revision;
        }

        public static bool operator ==(DocumentCreationInfo doc1, DocumentCreationInfo doc2)
        {
            return doc1.Equals(doc2);
        }

        public static bool operator !=(DocumentCreationInfo doc1, DocumentCreationInfo doc2)
        {
            return !doc1.Equals(doc2);
        }

        public override int GetHashCode()
        {
            // Equal values always hash alike; a null part concatenates as empty text.
            return (Id + "||" + Revision).GetHashCode();
        }

        #endregion
    }

    public class BulkAddInfo
    {
        //We add this constructor so that we dont have to set
        //Id for the documents we wish to add to the database.
        public BulkAddInfo()
        {
            Id = "";
        }

        public string Id { get; set; }
        private IDictionary<string, object> _fields = new Dictionary<string, object>();

        public IDictionary<string, object> Fields
        {
            get { return _fields; }
            // The setter copies the given dictionary, so later changes by the caller do not reach
            // this object. Null throws ArgumentNullException. The getter returns the live
            // dictionary.
            set { _fields = new Dictionary<string, object>(value); }
        }
    }

    public class JoinInfo
    {
        public JoinInfo(string typeValue, string fieldName, string mappedFieldName)
        {
            TypeValue = typeValue;
            FieldName = fieldName;
            MappedFieldName = mappedFieldName;
        }

        /// <summary>
        /// The primary query will return the ids of the documents returned by the 
        /// primary query.  Those ids are then assumed to refer to documents with
        /// the value at FieldName
        /// </summary>
        public string FieldName { get; private set; }

        /// <summary>
        /// This is the value of the type in the Type Field for the secondary documents.
        /// </summary>
        public string TypeValue { get; private set; }

        /// <summary>
        /// This is the name of the field where the secondary document will be added in
        /// the resulting document.
        /// </summary>
        public string MappedFieldName { get; private set; }
    }

    public class PagingAndSortingInfo
    {
        /// <summary>
        /// ItemsPerPage set to -1 means no page limit.
        /// </summary>
        public const int IncludeAllItemsConstant = -1;

        /// <summary>
        /// Defaults: start at the first item, return all items, no sort field (so SupportsSorting
        /// is false), ascending order.
        /// </summary>
        public PagingAndSortingInfo()
        {
            StartIndex = 0;
            ItemsPerPage = IncludeAllItemsConstant;
            SortField = string.Empty;
            SortOrder = SortOrder.Ascending;
        }

        public int StartIndex { get; set; }

        // Set to IncludeAllItemsConstant to return all items in one page.
        public int ItemsPerPage { get; set; }

        public string SortField { get; set; }
        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// False when SortField is null or empty.
        /// </summary>
        public bool SupportsSorting
        {
            get
            {
                return (!string.IsNullOrEmpty(SortField));
            }
        }
    }

    public class PrimaryQueryInfoForJoin
    {
        public PrimaryQueryInfoForJoin(string typeFieldName, string typeFieldValue, IDictionary<string, object> queryValues)
        {
            TypeFieldName = typeFieldName;
            TypeFieldValue = typeFieldValue;
            // Copies the query values; a null dictionary throws ArgumentNullException.
            QueryValues = new Dictionary<string, object>(queryValues); 
        }


        public string TypeFieldName { get; private set; }
        public string TypeFieldValue { get; private set; }
        public IDictionary<string, object> QueryValues { get; private set; }
    }
}
