using System.Configuration;
using Autodesk.Social.Core;
using Autodesk.Social.DocumentDatabase;
using Autodesk.Social.DocumentDatabase.RepositoryImplementation;
using Autodesk.Social.Services.Files.Configuration;

namespace Autodesk.Social.Services.Files
{
    /// <summary>
    /// This class gathers all of the settings necessary for loading the social files database
    /// </summary>
    internal class FilesDatabaseSettings : IDatabaseSettings
    {
        /// <summary>
        /// Both values are cached on first read, so later configuration changes are not seen by
        /// this instance.
        /// </summary>
        private string _databaseName;
        private string _documentDatabaseServer;

        /// <summary>
        /// Throws CoreException when the section is absent. Nothing is cached in that case, so
        /// every read tries again.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                if (_databaseName == null)
                {
                    if (FilesConfig == null)
                    {
                        throw new CoreException("FilesConfiguration not found in config file");
                    }
                    _databaseName = FilesConfig.DatabaseName;
                }
                return _databaseName;
            }
        }

        public string DocumentDatabaseServer
        {
            get
            {
                if (_documentDatabaseServer == null)
                {
                    _documentDatabaseServer = "";
                }
                return _documentDatabaseServer;
            }
        }

        /// <summary>
        /// This method just provides a way to get to the configuration without writing all of the boiler-plate code.
        /// It also provides a virtual method so that it can be overridden for unit testing purposes.
        /// </summary>
        protected virtual FilesConfiguration FilesConfig
        {
            get { return (FilesConfiguration)ConfigurationManager.GetSection("FilesConfiguration"); }
        }
    }
}
