using System.Configuration;

namespace Autodesk.RevitServer.Storage.Configuration
{
    /// <summary>
    /// Configuration element for the Default Provider configuration element.
    /// </summary>
    internal class DefaultProviderElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the name of the default provider.
        /// </summary>
        /// <value>
        /// The name of the default provider.
        /// </value>
        [ConfigurationProperty("provider", IsRequired = false, DefaultValue = "S3")]
        public string Provider => (string)this["provider"];
    }
}
