/*
 * Data contract describing one stored file to service callers: id, size, creation time, whether it
 * is still uploading, and its attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Social.Services.Files.ServiceContracts
{
    [DataContract(Namespace = ServiceNamespaces.FilesService, Name = "FileElement")]
    public partial class FileElement : IExtensibleDataObject
    {
        /// <summary>
        /// Starts as an empty dictionary, so an object created with new has non-null Attributes
        /// until the setter replaces it.
        /// </summary>
        private IDictionary<string, object> _attributes = new Dictionary<string, object>();

        [DataMember(Name = "Id")]
        public string Id { get; set; }

        [DataMember(Name = "Size")]
        public long Size { get; set; }

        [DataMember(Name = "CreationTime")]
        public DateTime CreationTime { get; set; }

        [DataMember(Name = "IsUploading")]
        public bool IsUploading { get; set; }

        [DataMember(Name = "Attributes")]
        public IDictionary<string, object> Attributes
        {
            get { return _attributes; }
            // Replaces the whole dictionary rather than merging entries.
            set { _attributes = value; }
        }

        #region Implementation of IExtensibleDataObject

        /// <summary>
        /// Holds members the contract does not know, so they survive a read-and-write round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
