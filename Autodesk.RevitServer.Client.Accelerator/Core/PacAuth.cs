using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using ManagedAdWebServices = AdWebServicesInterop.ManagedAdWebServices;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// The accelerator's view of the sign-in service: who is logged in and the bearer token that
    /// the model service calls carry.
    /// </summary>
    public class PacAuth : IPacAuth
    {
        private static readonly PacAuth instance = new PacAuth();

        private readonly ManagedAdWebServices webServices = new ManagedAdWebServices();

        private PacAuth()
        {
        }

        public static PacAuth Instance
        {
            get { return instance; }
        }

        public string OxygenUserId
        {
            get { return webServices.GetUserId(); }
        }

        public string OxygenAccessToken
        {
            get { return webServices.GetAccessToken(); }
        }

        public bool IsValidLogin()
        {
            return webServices.IsLoggedIn();
        }

        /// <summary>
        /// Puts the current login's access token on the action as its Authorization header; with
        /// no login the header is removed.
        /// </summary>
        public void UpdateOAuthHeader(IClientAction action, int requestType)
        {
            if (action == null)
            {
                return;
            }

            if (IsValidLogin())
            {
                action.HttpHeaders["Authorization"] = "Bearer " + OxygenAccessToken;
            }
            else
            {
                action.HttpHeaders.Remove("Authorization");
            }
        }
    }
}
