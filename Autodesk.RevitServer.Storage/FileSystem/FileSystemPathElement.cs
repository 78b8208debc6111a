using System.Configuration;

namespace Autodesk.RevitServer.Storage.FileSystem
{
    /// <summary>
    /// Holds the root folder for stored data. It falls back to the default below when the attribute
    /// is absent.
    /// </summary>
    internal class FileSystemPathElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the root folder of the file system storage.
        /// </summary>
        /// <value>
        /// The root folder of the file system storage.
        /// </value>
        [ConfigurationProperty("root", IsRequired = false, DefaultValue = @"c:\temp\revitserver.storage")]
        public string Root => (string)this["root"];
    }

}
