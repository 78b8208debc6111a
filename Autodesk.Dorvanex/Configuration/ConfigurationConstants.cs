/*
 * Collects the fixed names used when reading configuration: a section group name, several section
 * names, and the property names looked up inside them.
 */
namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    /// Being internal const fields, these values are copied into each use at compile time and can
    /// be referenced only from within this assembly.
    /// </summary>
    internal static class ConfigurationConstants
    {
        public const string BucketProperty = "bucket";
        public const string ConstantProperty = "constant";
        /// <summary>
        /// Singular and plural forms, such as constant and constants, are distinct names that must
        /// be kept apart.
        /// </summary>
        public const string ConstantsProperty = "constants";
        public const string CredentialProperty = "credential";
        public const string CredentialsProperty = "credentials";
        public const string CredentialsSection = "credentialsSettings";
        public const string EndpointProperty = "endpoint";
        public const string EndpointsProperty = "endpoints";
        public const string EndpointsSection = "endpointSettings";
        public const string GeneralSection = "generalSettings";
        public const string HostProperty = "host";
        public const string KeyProperty = "key";
        public const string NameProperty = "name";
        public const string PathProperty = "path";
        public const string PathsProperty = "paths";
        public const string PathSection = "pathSettings";
        public const string PortProperty = "port";
        public const string RegionProperty = "region";
        public const string SchemeProperty = "scheme";
        public const string SecretProperty = "secret";
        public const string SectionGroupName = "dorvanex";
        public const string TypeProperty = "type";
        public const string UnitySection = "unity";
        public const string ValueProperty = "value";
    }
}
