/*
 * A configuration section whose optional "credentials" child holds the named credential entries;
 * Settings.CredentialsSettings returns it.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    public class CredentialsSection : ConfigurationSection
    {
        [ConfigurationProperty("credentials", IsRequired = false)]
        public CredentialsElementCollection Credentials
        {
            get
            {
                return (CredentialsElementCollection)this["credentials"];
            }
        }
    }
}
