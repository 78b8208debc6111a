/*
 * Reads named credential entries into a collection keyed by their name attribute. Each entry can
 * also carry optional key, secret and type attributes. CredentialsSection exposes the collection,
 * and GetCredentials finds one entry by name.
 */
using System;
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class CredentialsElement : ConfigurationElement
    {
        /// <summary>
        /// Required and the collection key: an entry without name fails when the section loads.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
        }

        [ConfigurationProperty("key", IsRequired = false)]
        public string Key
        {
            get
            {
                return (string)base["key"];
            }
        }

        [ConfigurationProperty("secret", IsRequired = false)]
        public string Secret
        {
            get
            {
                return (string)base["secret"];
            }
        }

        [ConfigurationProperty("type", IsRequired = false)]
        public string Type
        {
            get
            {
                return (string)base["type"];
            }
        }
        
    }

    [ConfigurationCollection(typeof(CredentialsElement))]
    public class CredentialsElementCollection : ConfigurationElementCollection
    {

        public CredentialsElement GetCredentials(string name)
        {
            // Null when no entry has that name.
            return (CredentialsElement)this.BaseGet(name);
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // Basic map: entries appear directly as child tags, with no add, remove or clear
            // wrappers.
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }
        
        protected override string ElementName
        {
            get
            {
                return "credentials";
            }
        }

        protected override bool IsElementName(string elementName)
        {
            return elementName.Equals("credential", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CredentialsElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the value that GetCredentials compares against.
            return ((CredentialsElement)element).Name;
        }
        
    }
}
