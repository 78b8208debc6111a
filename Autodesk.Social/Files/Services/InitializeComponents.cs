/*
 * Application start and end hooks: Startup registers the core, files and web Castle config files,
 * and Shutdown shuts the container down.
 */
using System.Configuration;
using Autodesk.Social.Core.InversionOfControl;
using FilesConfiguration = Autodesk.Social.Services.Files.Configuration.FilesConfiguration;

namespace Autodesk.Social.Files.Services
{
    static class InitializeComponents
    {
        public static void Startup()
        {
            CastleClassFactory.Instance.AddConfigFile("CoreCastle.config");
            CastleClassFactory.Instance.AddConfigFile("FilesCastle.config");
            CastleClassFactory.Instance.AddConfigFile("WebCastle.config");
        }

        /// <summary>
        /// Reads the FilesConfiguration section on every access; GetSection yields null when the
        /// section is absent.
        /// </summary>
        static FilesConfiguration _FilesConfig
        {
            get { return (FilesConfiguration)ConfigurationManager.GetSection("FilesConfiguration"); }
        }

        static bool _UseSimpleDB
        {
            get { return _FilesConfig.DatabaseType == "SimpleDB"; }
        }

        public static void Shutdown()
        {
            CastleClassFactory.Instance.Shutdown();
        }
    }
}
