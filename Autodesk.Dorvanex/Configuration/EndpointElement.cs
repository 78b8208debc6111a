/*
 * Describes named network endpoints from configuration, each given by scheme, host, port and path
 * attributes. They are collected in a map keyed by name that EndpointSection exposes, and
 * GetEndpoint returns one by name.
 */
using System;
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class EndpointElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
        }

        /// <summary>
        /// When the attribute is omitted, Scheme reads "https".
        /// </summary>
        [ConfigurationProperty("scheme", IsRequired = false, DefaultValue = "https")]
        public string Scheme
        {
            get
            {
                return (string)base["scheme"];
            }
        }

        /// <summary>
        /// Required: an endpoint without host fails when the section is loaded.
        /// </summary>
        [ConfigurationProperty("host", IsRequired = true)]
        public string Host
        {
            get
            {
                return (string)base["host"];
            }
        }

        /// <summary>
        /// An omitted port reads as -1.
        /// </summary>
        [ConfigurationProperty("port", IsRequired = false, DefaultValue = -1)]
        public int Port
        {
            get
            {
                return (int)base["port"];
            }
        }

        [ConfigurationProperty("path", IsRequired = false, DefaultValue = null)]
        public string Path
        {
            get
            {
                return (string)base["path"];
            }
        }
        
    }

    [ConfigurationCollection(typeof(EndpointElement))]
    public class EndpointElementCollection : ConfigurationElementCollection
    {

        public EndpointElement GetEndpoint(string name)
        {
            // Null when no endpoint has that name.
            return (EndpointElement)this.BaseGet(name);
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // Basic map: endpoint tags appear directly, with no add, remove or clear wrappers.
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        protected override string ElementName
        {
            get
            {
                return "endpoint";
            }
        }

        protected override bool IsElementName(string elementName)
        {
            // Case-insensitive, so "Endpoint" tags are accepted too.
            return elementName.Equals("endpoint", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new EndpointElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((EndpointElement)element).Name;
        }
        
    }
}
