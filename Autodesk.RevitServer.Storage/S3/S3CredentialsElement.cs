/*
 * Reads the credentials configuration element. The "type" attribute selects the kind of credential
 * and defaults to InstanceProfile when it is left out.
 */
namespace Autodesk.RevitServer.Storage.S3
{
    using System.Configuration;

    internal class S3CredentialsElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = false, DefaultValue = S3CredentialType.InstanceProfile)]
        public S3CredentialType CredentialsType
        {
            get { return (S3CredentialType)this["type"]; }
        }

        /// <summary>
        /// The client factory uses the two key attributes only when the type is Basic.
        /// </summary>
        [ConfigurationProperty("AWSAccessKey", IsRequired = false)]
        public string AccessKey
        {
            get { return (string)this["AWSAccessKey"]; }
        }

        [ConfigurationProperty("AWSSecretKey", IsRequired = false)]
        public string SecretKey
        {
            get { return (string)this["AWSSecretKey"]; }
        }
    }
}
