using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    /// <summary>
    /// How a proxy reaches a node: the binding, and the HTTP headers (e.g. the OAuth header) sent
    /// with every call.
    /// </summary>
    public interface IClientAction
    {
        string TargetNode { get; }

        Binding Binding { get; }

        IDictionary<string, string> HttpHeaders { get; }
    }

    /// <summary>
    /// A basicHttp action. GetAction builds a fresh one from the settings each time and makes it
    /// the one that the next proxy of its kind for that node is built from.
    /// </summary>
    public abstract class BasicHttpAction : IClientAction
    {
        private static readonly ConcurrentDictionary<string, IClientAction> currentActions = new ConcurrentDictionary<string, IClientAction>();

        protected BasicHttpAction(string targetNode, TransferMode transferMode, long maxReceivedMessageSize)
        {
            TargetNode = targetNode;
            Binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
            {
                TransferMode = transferMode,
                MaxReceivedMessageSize = maxReceivedMessageSize,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            HttpHeaders = new ConcurrentDictionary<string, string>();
        }

        public string TargetNode { get; private set; }

        public Binding Binding { get; private set; }

        public IDictionary<string, string> HttpHeaders { get; private set; }

        protected static T MakeCurrent<T>(T action) where T : IClientAction
        {
            currentActions[typeof(T).Name + "|" + action.TargetNode] = action;
            return action;
        }

        internal static IClientAction Current<T>(string targetNode, Func<T> create) where T : IClientAction
        {
            return currentActions.GetOrAdd(typeof(T).Name + "|" + targetNode, key => create());
        }
    }

    /// <summary>
    /// Buffered basicHttp: a reply larger than the binding's default quota fails on the client
    /// with QuotaExceededException.
    /// </summary>
    public class BasicHttpBufferAction : BasicHttpAction
    {
        private BasicHttpBufferAction(string targetNode)
            : base(targetNode, TransferMode.Buffered, new BasicHttpBinding().MaxReceivedMessageSize)
        {
        }

        public static BasicHttpBufferAction GetAction(string targetNode)
        {
            return MakeCurrent(new BasicHttpBufferAction(targetNode));
        }

        internal static IClientAction Current(string targetNode)
        {
            return Current(targetNode, () => new BasicHttpBufferAction(targetNode));
        }
    }

    /// <summary>
    /// Streamed basicHttp, for replies of any size.
    /// </summary>
    public class BasicHttpStreamAction : BasicHttpAction
    {
        private BasicHttpStreamAction(string targetNode)
            : base(targetNode, TransferMode.Streamed, long.MaxValue)
        {
        }

        /// <summary>
        /// wstrustEnabled asks for a federated (WS-Trust) binding; only the plain one is built here.
        /// </summary>
        public static BasicHttpStreamAction GetAction(string targetNode, bool wstrustEnabled)
        {
            return MakeCurrent(new BasicHttpStreamAction(targetNode));
        }

        internal static IClientAction Current(string targetNode)
        {
            return Current(targetNode, () => new BasicHttpStreamAction(targetNode));
        }
    }
}
