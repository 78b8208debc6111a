/*
 * Maps a list of "constant" child tags, each with a required name and value, into a collection
 * keyed by name, which GeneralSection exposes as "constants". CreateNewElement and GetElementKey
 * let the configuration system build and index each element, and GetConstant looks one up by name.
 */
using System;
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class ConstantElement : ConfigurationElement
    {
        /// <summary>
        /// Name is the collection key, so GetConstant matches against this attribute.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get
            {
                return (string)base["value"];
            }
        }
        
    }

    [ConfigurationCollection(typeof(ConstantElement))]
    public class ConstantsElementCollection : ConfigurationElementCollection
    {

        public ConstantElement GetConstant(string name)
        {
            // BaseGet returns null when no element has that name.
            return (ConstantElement)this.BaseGet(name);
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
                return "constant";
            }
        }

        protected override bool IsElementName(string elementName)
        {
            // Case-insensitive, so "Constant" is accepted as well as "constant".
            return elementName.Equals("constant", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ConstantElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConstantElement)element).Name;
        }
        
    }
}
