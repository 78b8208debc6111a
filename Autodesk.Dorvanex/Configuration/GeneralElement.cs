/*
 * Holds general settings: an optional region element and the constants collection. The region
 * element has a required name and an optional bucket attribute. Settings.GeneralSettings returns
 * this section.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class GeneralSection : ConfigurationSection
    {
        [ConfigurationProperty("region", IsRequired = false)]
        public RegionElement Region
        {
            get
            {
                return (RegionElement)this["region"];
            }
        }

        [ConfigurationProperty("constants", IsRequired = false)]
        public ConstantsElementCollection Constants
        {
            get
            {
                return (ConstantsElementCollection)this["constants"];
            }
        }
    }

    public class RegionElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
        }

        /// <summary>
        /// In configuration the attribute is written "bucket", although the property is BucketName.
        /// </summary>
        [ConfigurationProperty("bucket", IsRequired = false)]
        public string BucketName
        {
            get
            {
                return (string)base["bucket"];
            }
        }
    }
}
