/*
 * Registers three named ILog implementations in the Unity container, then configures log4net. It
 * uses the application's configuration file when a section with the chosen name exists, and
 * otherwise an XML resource embedded in this assembly. On the embedded path, the diagnostics and
 * analytics log names and folders are resolved and stored in log4net's GlobalContext before the
 * XML is applied.
 */
using Autodesk.Dorvanex;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;
using Autodesk.Dorvanex.Configuration;
using System.Configuration;
using log4net.Config;
using log4net.Util;
using System.Diagnostics;


namespace Autodesk.Dorvanex.Diagnostics.log4net
{
    public class Log4NetApplication : IApplication 
    {
        public Log4NetApplication()
        {
        }

        public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
        {
            // Each registration is skipped when the name is already registered, so an earlier
            // registration for that name is kept.
            if (!context.Container.IsRegistered<ILog>("DorvanexDiagnostics"))
            {
                // ContainerControlledLifetimeManager makes the container hand back one shared
                // instance, and the constructor receives the registration name.
                context.Container.RegisterType<ILog, Logging.log4net.Old.Log>("DorvanexDiagnostics", new ContainerControlledLifetimeManager(), new InjectionConstructor("DorvanexDiagnostics"));
            }

            if (!context.Container.IsRegistered<ILog>("DorvanexNamed"))
            {
                // With no lifetime manager, Unity's default applies and each resolve creates a new
                // instance.
                context.Container.RegisterType<ILog, Logging.log4net.Old.Log>("DorvanexNamed", new InjectionConstructor("DorvanexNamed"));
            }

            if (!context.Container.IsRegistered<ILog>("DorvanexAnalytics"))
            {
                context.Container.RegisterType<ILog, Logging.log4net.Old.Log>("DorvanexAnalytics", new ContainerControlledLifetimeManager(), new InjectionConstructor("DorvanexAnalytics"));
            }

            string sectionName = GetSectionName(properties);
            // GetSection returns null when the application's config file declares no section of
            // that name, which selects the embedded configuration.
            object section = ConfigurationManager.GetSection(sectionName);

            if (section == null) 
            { 
                LoadEmbeddedConfig(properties); 
            }
            else
            {  
                Configure(SystemInfo.ConfigurationFileLocation);
            }
        }

        /// <summary>
        /// A missing file is retried under the same file name in the application base directory.
        /// For example, a missing other\app.config becomes BaseDirectory plus app.config, and if
        /// that is also missing a FileNotFoundException is thrown.
        /// </summary>
        public void Configure(string configFile)
        {
            FileInfo fileInfo = new FileInfo(configFile);

            if (!fileInfo.Exists)
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                string file = Path.GetFileName(configFile);

                string absPath = Path.Combine(folder, file);

                fileInfo = new FileInfo(absPath);

                if (!fileInfo.Exists) { throw new FileNotFoundException(); }
            }

            // ConfigureAndWatch reapplies the configuration whenever the file changes.
            XmlConfigurator.ConfigureAndWatch(fileInfo);
        }

        #region Helper Methods

        private void LoadEmbeddedConfig(IDictionary<string, object> properties)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (System.IO.Stream stream = assembly.GetManifestResourceStream(Constants.ConfigResourceName))
            {
                // GetLogPath returns null when neither the properties nor the path settings hold
                // the key, so the folder has no default. Both values pass through Guard before
                // use.
                string logFile = GetLogFile(properties, "diagnostics.LogFile", "diagnostics");
                string logPath = GetLogPath(properties, "diagnostics.LogPath");

                Guard.IsNullOrWhiteSpace(logFile, "diagnostics log file");
                Guard.IsNullOrWhiteSpace(logPath, "diagnostics log path");

                // These properties are set before XmlConfigurator.Configure below, so their values
                // are in place when the embedded XML is applied.
                GlobalContext.Properties[Keys.DiagnosticsLogPath] = logPath;
                GlobalContext.Properties[Keys.DiagnosticsLogName] = logFile;

                logFile = GetLogFile(properties, "analytics.LogFile", "analytics");
                logPath = GetLogPath(properties, "analytics.LogPath");

                Guard.IsNullOrWhiteSpace(logFile, "analytics log file");
                Guard.IsNullOrWhiteSpace(logPath, "analytics log path");

                GlobalContext.Properties[Keys.AnalyticsLogPath] = logPath;
                GlobalContext.Properties[Keys.AnalyticsLogName] = logFile;

                XmlConfigurator.Configure(stream);
            }
        }

        /// <summary>
        /// The lookup order is the properties dictionary, then the path settings, then a default
        /// built from the prefix and the executable name. A process at C:\apps\tool.exe with prefix
        /// diagnostics gets diagnostics-tool.exe, which ChangeExtension turns into
        /// diagnostics-tool.log.
        /// </summary>
        private string GetLogFile(IDictionary<string, object> dict, string propertyName, string defaultPrefix)
        {
            // First, check the application properties
            object file;

            if (dict.TryGetValue(propertyName, out file))
            {
                return (string)file;
            }
            else
            {
                // Second, check the path settings section
                var result = Autodesk.Dorvanex.Configuration.Settings.PathSettings.Paths.GetPath(propertyName);

                if (result != null)
                {
                    return result.Value;
                }
            }

            string processName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string logfile = String.Format("{0}-{1}", defaultPrefix, Path.GetFileName(processName));

            return Path.ChangeExtension(logfile, Constants.LogExtension);
        }

        private string GetLogPath(IDictionary<string, object> dict, string propertyName)
        {
            // First, check the application properties
            object path;

            if (dict.TryGetValue(propertyName, out path))
            {
                return (string)path;
            }
            else
            {
                // Second, check the path settings section
                var result = Autodesk.Dorvanex.Configuration.Settings.PathSettings.Paths.GetPath(propertyName);

                if (result != null)
                {
                    return result.Value;
                }
            }

            return null;
        }

        private string GetSectionName(IDictionary<string, object> dict)
        {
            // First, check the application properties
            object section;

            if (dict.TryGetValue(Log4NetProperties.Section, out section))
            {
                return (string)section;
            }

            return Constants.Log4NetSection; // The default
        }

        #endregion
    }
}
