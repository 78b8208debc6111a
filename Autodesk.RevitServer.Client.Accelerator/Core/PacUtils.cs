using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

using IModelService = Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model.IModelService;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// This class contains the common Pac utility functions.
    /// </summary>
    public class PacUtils
    {
        /// <summary>
        /// Build a buffered client proxy for stream downloading using WCF.
        /// </summary>
        public static IClientProxy<IModelService> BuildBufferedClientProxy()
        {
            // Always update the binding based on config, do not reuse a binding.
            PacAuth.Instance.UpdateOAuthHeader(BasicHttpBufferAction.GetAction(PacCacheManager.Instance.TargetNode), 1);

            // The header is refreshed on every call, before the proxy is requested. Both builders
            // pass isSingleDomain false for the same TargetNode.
            return ProxyProvider.Instance.GetBufferedProxy<IModelService>(PacCacheManager.Instance.TargetNode, isSingleDomain: false);
        }

        /// <summary>
        /// Build a streamed client proxy for stream downloading using WCF.
        /// </summary>
        public static IClientProxy<IModelService> BuildStreamedClientProxy()
        {
            // Always update the binding based on config, do not reuse a binding.
            PacAuth.Instance.UpdateOAuthHeader(
                BasicHttpStreamAction.GetAction(PacCacheManager.Instance.TargetNode, wstrustEnabled: false),
                1);
            // Unlike the buffered builder, the streamed action is created with WS-Trust explicitly
            // disabled. This proxy is used where the response body should not be held whole in
            // memory.
            return ProxyProvider.Instance.GetStreamedProxy<IModelService>(PacCacheManager.Instance.TargetNode, isSingleDomain: false);
        }
    }
}
