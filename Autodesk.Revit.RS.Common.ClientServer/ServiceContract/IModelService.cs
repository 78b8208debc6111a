using System;
using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model
{
    /// <summary>
    /// The model service: reads of a model's versions and the locations of their files.
    /// </summary>
    [ServiceContract]
    public interface IModelService
    {
        /// <summary>Names the storage provider (and its attributes) that serves the data URIs.</summary>
        [OperationContract]
        RevitServerStorageConfiguration GetRevitServerStorageConfiguration(ServiceSessionToken sessionToken);

        /// <summary>
        /// Opens a read of the versions after fromVersion up to toVersion. The token is
        /// ModelDataAccessNoUpdateToken when the client holds the latest version already.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ModelMissingFault))]
        [FaultContract(typeof(ModelIncompatibleRollbackFault))]
        ModelDataResourceMap BeginReadData(ServiceModelSessionToken sessionToken, ModelVersion fromVersion, ModelVersion toVersion,
                                           out ModelDataAccessToken accessToken, out bool showHudNotification, ReadDataOption option);

        /// <summary>Where the file of a read can be downloaded from.</summary>
        [OperationContract]
        [FaultContract(typeof(ModelMissingFault))]
        Uri GetDataURI(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, ModelDataResourceInfo resourceInfo);

        /// <summary>Closes a read.</summary>
        [OperationContract]
        void EndReadData(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, Guid clientGuid);
    }
}
