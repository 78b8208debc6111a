/*
 * Carries the caller's identity through the client-server contract: a data-contract token holding
 * the user name, the single sign-on user name and access token, the client machine and an
 * operation id, and a model-level subtype that adds the model, product information, client version
 * and project. Both types only store the values given to their constructors, and all setters are
 * private, so a token does not change after it is built.
 */
using System.Runtime.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    /// <summary>
    /// Who calls the service, from where, and for which operation.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ServiceModelSessionToken))]
    public class ServiceSessionToken
    {
        /// <summary>
        /// No argument is checked; nulls are kept as given.
        /// </summary>
        public ServiceSessionToken(string userName, string ssoUserName, string ssoAccessToken, string clientMachine, string operationGUID)
        {
            UserName = userName;
            SSO_UserName = ssoUserName;
            SSO_AccessToken = ssoAccessToken;
            ClientMachine = clientMachine;
            OperationGUID = operationGUID;
        }

        /// <summary>
        /// DataContractSerializer reads and writes these members despite the private setters, and
        /// runs no constructor when reading, so a received token gets its values from the message
        /// alone.
        /// </summary>
        [DataMember]
        public string UserName { get; private set; }

        [DataMember]
        public string SSO_UserName { get; private set; }

        [DataMember]
        public string SSO_AccessToken { get; private set; }

        [DataMember]
        public string ClientMachine { get; private set; }

        [DataMember]
        public string OperationGUID { get; private set; }
    }

    /// <summary>
    /// A session token for a call about one model of a project.
    /// </summary>
    [DataContract]
    public class ServiceModelSessionToken : ServiceSessionToken
    {
        public ServiceModelSessionToken(ModelIdentity modelIdentity, string userName, string ssoUserName, string ssoAccessToken, string clientMachine, string operationGUID,
                                        string productInformation, string clientVersion, string projectGuid)
            : base(userName, ssoUserName, ssoAccessToken, clientMachine, operationGUID)
        {
            ModelIdentity = modelIdentity;
            ProductInformation = productInformation;
            ClientVersion = clientVersion;
            ProjectGuid = projectGuid;
        }

        [DataMember]
        public ModelIdentity ModelIdentity { get; private set; }

        [DataMember]
        public string ProductInformation { get; private set; }

        [DataMember]
        public string ClientVersion { get; private set; }

        [DataMember]
        public string ProjectGuid { get; private set; }
    }
}
