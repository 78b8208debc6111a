/*
 * A typed view of the "dorvanex" section group that casts each named child section to its class. A
 * missing section yields null. A section found under one of these names but of another type throws
 * InvalidCastException from the cast.
 */
using System.Configuration;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class SectionGroup : ConfigurationSectionGroup
    {
        [ConfigurationProperty("generalSettings", IsRequired = false)]
        public GeneralSection GeneralSection
        {
            get
            {
                return (GeneralSection)this.Sections["generalSettings"];   
            }
        }

        [ConfigurationProperty("credentialsSettings", IsRequired = false)]
        public CredentialsSection CredentialsSecton
        {
            get
            {
                return (CredentialsSection)this.Sections["credentialsSettings"];
            }
        }

        [ConfigurationProperty("endpointSettings", IsRequired = false)]
        public EndpointSection EndpointSection
        {
            get
            {
                return (EndpointSection)this.Sections["endpointSettings"];
            }
        }

        [ConfigurationProperty("pathSettings", IsRequired = false)]
        public PathSection PathSection
        {
            get
            {
                return (PathSection)this.Sections["pathSettings"];
            }
        }

        /// <summary>
        /// ApplicationServices reads the Unity section through Settings.Unity, not through this
        /// property.
        /// </summary>
        [ConfigurationProperty("unity", IsRequired = false, DefaultValue = null)]
        public UnityConfigurationSection UnitySection
        {
            get
            {
                return (UnityConfigurationSection)this.Sections["unity"];
            }
        }
    }
}
