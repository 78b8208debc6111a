/*
 * Holds the stored record of an uploaded file: fixed metadata as typed properties, free-form
 * Attributes, and the database Id and Revision. SaveDocument takes a stored document and copies
 * every field that is not one of the standard names into Attributes. SetIdFromDocumentCreation
 * records the Id and Revision, and FileRepository.CreateFile calls it after the database creates
 * the document. Attributes, Id and Revision are marked ScriptIgnore, so JavaScriptSerializer
 * leaves them out.
 */
using System;
using System.Collections.Generic;
using Autodesk.Social.DocumentDatabase;
using Autodesk.Social.DocumentDatabase.RepositoryImplementation;
using System.Web.Script.Serialization;
using System.Linq;

namespace Autodesk.Social.Services.Files.Repository
{
    public class File : ISaveDocumentDuringObjectCreation, Autodesk.Social.DocumentDatabase.RepositoryImplementation.IIdAndRevisionGetterAndSetter
    {
        /// <summary>
        /// Names of the fields that map onto typed properties; SaveDocument skips them so they
        /// never also appear in Attributes.
        /// </summary>
        private static readonly HashSet<string> _standardFieldNames = new HashSet<string>()
        {
            {FieldName_Size},
            {FieldName_CreationTime},
            {FieldName_UploadStatus},
            {FieldName_BytesUploaded},
            {FieldName_LastUploadTime},
            {FieldName_ApplicationId},
            {FieldName_ScopingId},
            {FieldName_CallbackUrl}
        };

        #region Public Fields / Properties
        public const string FieldName_Size = "Size";
        public const string FieldName_CreationTime = "CreationTime";
        public const string FieldName_UploadStatus = "UploadStatus";
        public const string FieldName_BytesUploaded = "BytesUploaded";
        public const string FieldName_LastUploadTime = "LastUploadTime";
        public const string FieldName_ApplicationId = "ApplicationId";
        public const string FieldName_ScopingId = "ScopingId";
        /// <summary>
        /// The field name stored here matches the property name
        /// AsynchronousUploadFinishCallbackUrl, not the shorter constant name.
        /// </summary>
        public const string FieldName_CallbackUrl = "AsynchronousUploadFinishCallbackUrl";
        public static IEnumerable<string> StandardFieldNames { get { return _standardFieldNames; } }
        public File() { _InitFields(); }
        public long Size { get; set; }
        public DateTime CreationTime { get; set; }
        public UploadStatus UploadStatus { get; set; }
        public long BytesUploaded { get; set; }
        public DateTime LastUploadTime { get; set; }
        public string ApplicationId { get; set; }
        public string ScopingId { get; set; }
        public string AsynchronousUploadFinishCallbackUrl { get; set; }
        [ScriptIgnore]
        public IDictionary<string, object> Attributes { get; set; }
        #endregion

        #region ISaveDocumentDuringObjectCreation Members
        public void SaveDocument(IDocument doc)
        {
            IDictionary<string, object> docFields = doc.Fields;
            var attributesToSave = docFields.Where(f => StandardFieldNames.Contains(f.Key) == false);
            foreach (var a in attributesToSave)
                this.Attributes.Add(a);
        }
        #endregion 

        #region IIdAndRevisionGetterAndSetter
        [ScriptIgnore]
        public string Id { get; private set; }
        [ScriptIgnore]
        public string Revision { get; private set; }
        public void SetIdFromDocumentCreation(string id, string revision)
        {
            this.Id = id;
            this.Revision = revision;
        }
        #endregion

        /// <summary>
        /// Gives every field a non-null default, so a File read back without some fields still has
        /// an empty Attributes dictionary and empty strings rather than nulls.
        /// </summary>
        private void _InitFields()
        {
            this.Attributes = new Dictionary<string, object>();
            this.Size = 0;
            this.BytesUploaded = 0;
            this.CreationTime = DateTime.MinValue;
            this.LastUploadTime = DateTime.MinValue;
            this.UploadStatus = UploadStatus.Unknown;
            this.ApplicationId = "";
            this.ScopingId = "";
            this.AsynchronousUploadFinishCallbackUrl = "";
        }
    }
}
