using System.Configuration;

namespace Autodesk.RevitServer.Storage.Configuration
{
    /// <summary>
    /// Configuration element for the keyPath configuration element.
    /// </summary>
    internal class KeyPathElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the model data format.
        /// </summary>
        /// <value>
        /// The model data format.
        /// </value>
        [ConfigurationProperty("modelDataFormat", IsRequired = false)]
        public string ModelDataFormat => (string)this["modelDataFormat"];


        /// <summary>
        /// Gets the path format.
        /// </summary>
        /// <value>
        /// The path format.
        /// </value>
        [ConfigurationProperty("pathFormat", IsRequired = false)]
        public string PathFormat => (string)this["pathFormat"];

        /// <summary>
        /// Gets the publish model data format.
        /// </summary>
        /// <value>
        /// The publish model data format.
        /// </value>
        [ConfigurationProperty("publishModelDataFormat", IsRequired = false)]
        public string PublishModelDataFormat => (string)this["publishModelDataFormat"];
    }
}
