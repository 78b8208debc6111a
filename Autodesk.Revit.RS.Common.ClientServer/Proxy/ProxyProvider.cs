using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    /// <summary>
    /// A channel to a service; disposing it closes the channel.
    /// </summary>
    public interface IClientProxy<T> : IDisposable
    {
        T Proxy { get; }
    }

    /// <summary>
    /// Builds proxies to the services of a node. A node is "host[:port]"; a service contract
    /// ISomeService is reached at http://node/SomeService.
    /// </summary>
    public class ProxyProvider
    {
        public static ProxyProvider Instance { get; } = new ProxyProvider();

        /// <summary>
        /// A buffered proxy built from the node's current BasicHttpBufferAction. isSingleDomain is
        /// taken for the callers' sake: the basicHttp proxies do not differ by it.
        /// </summary>
        public IClientProxy<T> GetBufferedProxy<T>(string targetNode, bool isSingleDomain)
        {
            return new ClientProxy<T>(BasicHttpBufferAction.Current(targetNode));
        }

        /// <summary>
        /// A streamed proxy built from the node's current BasicHttpStreamAction.
        /// </summary>
        public IClientProxy<T> GetStreamedProxy<T>(string targetNode, bool isSingleDomain)
        {
            return new ClientProxy<T>(BasicHttpStreamAction.Current(targetNode));
        }

        public static Uri ServiceAddress<T>(string targetNode)
        {
            var name = typeof(T).Name;
            return new Uri("http://" + targetNode + "/" + (name.StartsWith("I") ? name.Substring(1) : name));
        }

        private class ClientProxy<T> : IClientProxy<T>
        {
            private readonly ChannelFactory<T> factory;

            public ClientProxy(IClientAction action)
            {
                factory = new ChannelFactory<T>(action.Binding, new EndpointAddress(ServiceAddress<T>(action.TargetNode)));
                factory.Endpoint.EndpointBehaviors.Add(new HttpHeadersBehavior(action));
                Proxy = factory.CreateChannel();
            }

            public T Proxy { get; private set; }

            public void Dispose()
            {
                var channel = (ICommunicationObject)Proxy;
                try
                {
                    if (channel.State == CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else
                    {
                        channel.Close();
                    }
                    factory.Close();
                }
                catch (CommunicationException)
                {
                    channel.Abort();
                    factory.Abort();
                }
                catch (TimeoutException)
                {
                    channel.Abort();
                    factory.Abort();
                }
            }
        }

        /// <summary>
        /// Sends the action's HTTP headers with every call.
        /// </summary>
        private class HttpHeadersBehavior : IEndpointBehavior, IClientMessageInspector
        {
            private readonly IClientAction action;

            public HttpHeadersBehavior(IClientAction action)
            {
                this.action = action;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                object value;
                HttpRequestMessageProperty property;
                if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out value))
                {
                    property = (HttpRequestMessageProperty)value;
                }
                else
                {
                    property = new HttpRequestMessageProperty();
                    request.Properties.Add(HttpRequestMessageProperty.Name, property);
                }
                foreach (var header in action.HttpHeaders.ToList())
                {
                    property.Headers[header.Key] = header.Value;
                }
                return null;
            }

            /// <summary>
            /// A buffered reply larger than the binding's quota is refused with QuotaExceededException,
            /// as WCF does (Mono's channel reads it whole without that check).
            /// </summary>
            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
                var binding = (BasicHttpBinding)action.Binding;
                object value;
                long length;
                if (binding.TransferMode == TransferMode.Buffered && reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out value) &&
                    long.TryParse(((HttpResponseMessageProperty)value).Headers[HttpResponseHeader.ContentLength], out length) &&
                    length > binding.MaxReceivedMessageSize)
                {
                    throw new QuotaExceededException("The reply of " + length + " bytes exceeds the buffered quota of " + binding.MaxReceivedMessageSize + " bytes.");
                }
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
