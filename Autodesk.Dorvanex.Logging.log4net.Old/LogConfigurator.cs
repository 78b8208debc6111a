namespace Autodesk.Dorvanex.Logging.log4net.Old
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Provides helper methods to setup <see cref="global::log4net"/>.
    /// </summary>
    public class LogConfigurator : ILogConfigurator
    {
        /// <summary>The name of the default log4net configuration file.</summary>
        public const string DefaultConfigurationFile = "log4net.config";

        /// <summary>
        /// Configures log4net using the specified configuration file.
        /// If the specified file cannot be found, the base directory is checked for the file. If it is still
        /// not found, <see cref="FileNotFoundException"/> is thrown.
        /// </summary>
        /// <param name="configFile">The configuration to use when configuring log4net.</param>
        /// <exception cref="FileNotFoundException">When the specified configuration file cannot be found.</exception>
        public void Configure(string configFile)
        {
            // A relative path is resolved against the current working directory first, and only
            // then against the application base directory.
            var file = new FileInfo(configFile);
            if (!file.Exists)
            {
                var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Only the file name is kept for the fallback, so "conf/log4net.config" is looked
                // up as "log4net.config" in the base directory.
                var justFileName = Path.GetFileName(configFile);
                var fileNameWithBase = Path.Combine(baseDirectory, justFileName);
                file = new FileInfo(fileNameWithBase);
                if (!file.Exists)
                {
                    // The exception has no message and no file name, so callers cannot tell which
                    // path failed.
                    throw new FileNotFoundException();
                }
            }

            // ConfigureAndWatch reloads the configuration whenever the file changes, without a
            // restart.
            global::log4net.Config.XmlConfigurator.ConfigureAndWatch(file);

            // Adds "hostname" to the global context.
            global::log4net.GlobalContext.Properties["hostname"] = GetHostName();
        }

        /// <summary>
        /// Configures log4net using the application's configuration file.
        /// </summary>
        public void Configure()
        {
            // Uses the application's own configuration file, such as app.config or web.config.
            Configure(global::log4net.Util.SystemInfo.ConfigurationFileLocation);
        }

        /// <summary>
        /// Falls back to the DNS host name whenever the metadata request fails or takes longer than
        /// one second.
        /// </summary>
        private string GetHostName()
        {
            // On Windows, gets the name of the local computer.
            var hostname = Dns.GetHostName();

            // On linux, it always returns "ip-10-0-0-0", while metadata service gets real DNS-protected name.
            // See http://stackoverflow.com/questions/4233962/how-to-get-running-amazon-ec2-instances-dns-name-under-linux-or-c-sharp
            try
            {
                // The appSettings key MetadataHostNameUrl replaces the metadata address, e.g. on a
                // machine that is not in the cloud.
                var request = WebRequest.Create(ConfigurationManager.AppSettings["MetadataHostNameUrl"] ?? "http://169.254.169.254/latest/meta-data/local-hostname");
                // A short timeout bounds the delay Configure adds on machines where this address
                // does not answer.
                request.Timeout = 1000;
                using (var response = request.GetResponse())
                using (var stream = new StreamReader(response.GetResponseStream()))
                {
                    // The response body replaces the DNS name as it is, with no trimming, so an empty
                    // body gives an empty host name.
                    hostname = stream.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return hostname;
        }
    }
}
