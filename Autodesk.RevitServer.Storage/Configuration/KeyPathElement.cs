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
        [ConfigurationProperty("modelDataFormat", IsRequired = false, DefaultValue = "projects/{0}/models/{1}/data/{2}")]
        public string ModelDataFormat => (string)this["modelDataFormat"];


        /// <summary>
        /// Gets the path format.
        /// </summary>
        /// <value>
        /// The path format.
        /// </value>
        [ConfigurationProperty("pathFormat", IsRequired = false, DefaultValue = "projects/{0}/models/{1}")]
        public string PathFormat => (string)this["pathFormat"];

        /// <summary>
        /// Gets the publish model data format.
        /// </summary>
        /// <value>
        /// The publish model data format.
        /// </value>
        [ConfigurationProperty("publishModelDataFormat", IsRequired = false, DefaultValue = "models/{0}/{1}")]
        public string PublishModelDataFormat => (string)this["publishModelDataFormat"];
    }
}
