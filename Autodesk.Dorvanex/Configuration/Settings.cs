/*
 * Opens the configuration once in the static constructor and serves typed sections from the
 * "dorvanex" group. Each typed property reads through GetSection<T>, which calls GetSection, which
 * calls GetSectionGroup. The four settings properties swap a missing section for a new empty one,
 * so callers can read collections without null checks. Unity keeps the null, which
 * ApplicationServices tests before loading.
 */
using Autodesk.Dorvanex.Configuration;
using System;
using System.Configuration;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    /// Typed access to the sections of the "dorvanex" section group.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Runs once, before the first use of any member; if it throws, every later access to
        /// Settings throws TypeInitializationException.
        /// </summary>
        static Settings()
        {
            _config = ConfigurationManager.OpenExeConfiguration("");
            Guard.IsNull(_config, "config");
        }

        private static System.Configuration.Configuration _config;

        /// <summary>
        /// Null when the group is absent or is not declared as a SectionGroup.
        /// </summary>
        public static SectionGroup SectionGroup { get { return GetSectionGroup() as SectionGroup; } }

        public static CredentialsSection CredentialsSettings
        {
            get
            {
                CredentialsSection s = GetSection<CredentialsSection>("credentialsSettings");
                // A new section is read from no file, so its collections are empty.
                return s == null ? new CredentialsSection() : s;
            }
        }

        public static EndpointSection EndpointSettings
        {
            get
            {
                EndpointSection s = GetSection<EndpointSection>("endpointSettings");
                return s == null ? new EndpointSection() : s;
            }
        }

        public static GeneralSection GeneralSettings
        {
            get
            {
                GeneralSection s = GetSection<GeneralSection>("generalSettings");
                return s == null ? new GeneralSection() : s;
            }
        }

        public static PathSection PathSettings
        {
            get
            {
                PathSection s = GetSection<PathSection>("pathSettings");
                return s == null ? new PathSection() : s;
            }
        }

        public static UnityConfigurationSection Unity
        {
            get
            {
                // No fallback here: null tells ConfigureUnity to skip loading.
                return GetSection<UnityConfigurationSection>("unity");
            }
        }


        public static ConfigurationSectionGroup GetSectionGroup()
        { 
            return GetSectionGroup("dorvanex"); 
        }

        public static ConfigurationSectionGroup GetSectionGroup(string sectionGroupName)
        {
            // Any exception while reading the group is swallowed and reported as null, the same as
            // a missing group.
            try
            {
                return _config.SectionGroups.Get(sectionGroupName);
            }
            catch (Exception ){ }
            return null;
        }

        public static ConfigurationSection GetSection(string sectionGroupName, string sectionName)
        {
            ConfigurationSectionGroup group = GetSectionGroup(sectionGroupName);
            if (group != null)
            {
                // Sections.Get returns null for an unknown section name.
                return group.Sections.Get(sectionName);
            }
            return null;
        }

        public static ConfigurationSection GetSection(string sectionName)
        {
            return GetSection("dorvanex", sectionName);
        }

        public static T GetSection<T>(string sectionGroupName, string sectionName) where T : ConfigurationSection
        {
            // The as-cast gives null when the section exists but is of another type.
            return GetSection(sectionGroupName, sectionName) as T;
        }

        public static T GetSection<T>(string sectionName) where T : ConfigurationSection
        {
            return GetSection<T>("dorvanex", sectionName);
        }

    }
}
