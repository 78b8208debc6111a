using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
    /// <summary>
    /// Handed out by BeginReadData for one read and given back with each call of that read.
    /// </summary>
    [DataContract]
    public class ModelDataAccessToken
    {
        /// <summary>The client already holds the latest version: nothing to read, nothing to end.</summary>
        public static readonly ModelDataAccessToken ModelDataAccessNoUpdateToken = new ModelDataAccessToken(Guid.Empty);

        public ModelDataAccessToken(Guid accessGuid)
        {
            AccessGuid = accessGuid;
        }

        [DataMember]
        public Guid AccessGuid { get; private set; }
    }
}
