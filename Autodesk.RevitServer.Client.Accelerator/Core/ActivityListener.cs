/*
 * Opens a WCF service host for PacService as soon as it is constructed, logs each endpoint address
 * it listens on, and closes the host on Dispose.
 */
using System;
using System.ServiceModel;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Hosts PacService for the life of the program. The binding and address come from the
    /// program's configuration (system.serviceModel, service PacService).
    /// </summary>
    public class ActivityListener : IDisposable
    {
        private IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        private ServiceHost host;

        public ActivityListener()
        {
            host = new ServiceHost(typeof(PacService));
            host.Open();

            foreach (var endpoint in host.Description.Endpoints)
            {
                context.GetLogger().InfoFormat("PAC service listening at {0}", endpoint.Address);
            }
        }

        public void Dispose()
        {
            if (host != null)
            {
                try
                {
                    // Close shuts the host down gracefully; if it throws, Abort tears it down at
                    // once so the listener is still released.
                    host.Close();
                }
                catch (Exception e)
                {
                    context.GetLogger().Warn(e);
                    host.Abort();
                }

                // Clearing host makes a second Dispose do nothing.
                host = null;
            }
        }
    }
}
