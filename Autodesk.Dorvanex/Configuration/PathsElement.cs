/*
 * Collects named path entries, each with a required name and an optional value, into a map keyed
 * by name. PathSection exposes the map, and GetPath finds one entry by name.
 */
using System;
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class PathElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
        }

        [ConfigurationProperty("value", IsRequired = false)]
        public string Value
        {
            get
            {
                return (string)base["value"];
            }
        }
        
    }

    [ConfigurationCollection(typeof(PathElement))]
    public class PathElementCollection : ConfigurationElementCollection
    {
        public PathElement GetPath(string name)
        {
            // Null when no path has that name.
            return (PathElement)this.BaseGet(name);
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMapAlternate; }
        }

        protected override string ElementName
        {
            get
            {
                return "path";
            }
        }

        protected override bool IsElementName(string elementName)
        {
            // Case-insensitive match on the child tag name.
            return elementName.Equals("path", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new PathElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PathElement)element).Name;
        }
        
    }
}
