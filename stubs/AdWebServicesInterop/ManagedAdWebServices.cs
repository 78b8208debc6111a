// Stand-in for the sign-in service interop (AdWebServicesInterop.ManagedAdWebServices), which cannot be had.
// It does not sign anyone in: it says who is logged in from the appSettings "LoginUserId" (with the
// access token from "LoginAccessToken"), and that no one is when "LoginUserId" is empty or missing.
using System;
using System.Configuration;

namespace AdWebServicesInterop
{
    public class ManagedAdWebServices : IDisposable
    {
        public bool IsLoggedIn()
        {
            return !string.IsNullOrWhiteSpace(GetUserId());
        }

        public string GetUserId()
        {
            return ConfigurationManager.AppSettings["LoginUserId"];
        }

        public string GetAccessToken()
        {
            return IsLoggedIn() ? ConfigurationManager.AppSettings["LoginAccessToken"] : null;
        }

        public void Dispose()
        {
        }
    }
}
