namespace Autodesk.Dorvanex.Configuration
{
    using Unity;
    using Microsoft.Practices.Unity.Configuration;

    /// <summary>
    /// Provides helper methods for enabling unity configuration support within a <see cref="IExecutionContext" /> instance.
    /// </summary>
    public static class IExecutionContextUnityExtensions
    {
        /// <summary>
        /// Retrieves the configuration for unity from the appSetting/applicationSettings named <paramref name="sectionName" />
        /// and will load the configuration into the relevant unity container for the <paramref name="context" />.
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> with which to configure the unity instance using the unity configuration on the appSetting/applicationSettings named <paramref name="sectionName" /></param>
        /// <param name="sectionName">The named application/appSetting section in which to find the unity configuration</param>
        /// <returns>A boolean indicating if the unity configuration was able to be loaded or not</returns>
        public static bool ConfigureUnity(this IExecutionContext context, string sectionName)
        {
            // A null section name throws ArgumentNullException; a blank one throws
            // ArgumentException.
            Guard.IsNullOrWhiteSpace(sectionName, "sectionName");

            var configLoaded = false;

            // A missing section comes back as null, and the method then returns false without
            // touching the container.
            var unityConfiguration = Settings.GetSection<UnityConfigurationSection>(sectionName);
            if (unityConfiguration != null)
            {
                // Registrations are added to this context's own container, so a child context's
                // configuration does not reach its parent.
                context.Container.LoadConfiguration(unityConfiguration);
                configLoaded = true;
            }

            return configLoaded;
        }
    }
}
