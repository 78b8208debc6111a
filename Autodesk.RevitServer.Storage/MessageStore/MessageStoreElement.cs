using System.Configuration;

namespace Autodesk.RevitServer.Storage.MessageStore
{
    /// <summary>
    /// Holds where message results are written. The root falls back to the default below when the
    /// attribute is absent.
    /// </summary>
    internal class MessageStoreElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the root folder of the message store.
        /// </summary>
        /// <value>
        /// The root folder of the message store.
        /// </value>
        [ConfigurationProperty("root", IsRequired = false, DefaultValue = @"c:\temp\messages")]
        public string Root => (string)this["root"];
    }
}
