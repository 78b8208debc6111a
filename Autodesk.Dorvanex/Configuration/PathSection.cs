/*
 * A section wrapping the optional "paths" collection; Settings.PathSettings returns it, or an
 * empty section when it is absent.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class PathSection : ConfigurationSection
    {
        [ConfigurationProperty("paths", IsRequired = false)]
        public PathElementCollection Paths
        {
            get
            {
                return (PathElementCollection)this["paths"];
            }
        }
    }
}
