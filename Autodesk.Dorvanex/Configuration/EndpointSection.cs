/*
 * A section wrapping the optional "endpoints" collection; Settings.EndpointSettings returns it, or
 * an empty section when it is absent.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class EndpointSection : ConfigurationSection
    {
        [ConfigurationProperty("endpoints", IsRequired = false)]
        public EndpointElementCollection Endpoints
        {
            get
            {
                return (EndpointElementCollection)this["endpoints"];
            }
        }
    }
}
