/*
 * Supplies the disk storage directory by reading the DiskStorage element of the FilesConfiguration
 * section. The section is looked up through ConfigurationManager each time a property is read, not
 * held in a field. StoragePath goes through DiskConfig, which goes through FilesConfig, so a
 * subclass that overrides either virtual property changes where the path comes from.
 */
using System;
using Autodesk.Social.Services.Files.Configuration;
using System.Configuration;

namespace Autodesk.Social.Services.Files.Internals
{
    using Autodesk.Social.Web;



    internal class DiskFileStorageSettings : Autodesk.Social.Services.Files.Internals.IDiskFileStorageSettings
    {
        #region IDiskFileStorageSettings Members
        /// <summary>
        /// Gets the path to the directory for disk file storage
        /// </summary>
        public String StoragePath
        {
            get { return this.DiskConfig.StoragePath; }
        }

        #endregion
        #region Protected Methods
        /// <summary>
        /// Gets the disk configuration from the Files.config file
        /// </summary>
        protected virtual DiskStorageElement DiskConfig
        {
            get
            {
                // A configuration without a DiskStorage element fails here with FilesException
                // instead of returning a null path.
                if(this.FilesConfig.DiskStorage != null)
                {
                    return this.FilesConfig.DiskStorage;
                }

                throw new FilesException("Trying to use disk but DiskStorage settings are not in Files.config");
            }
        }

        /// <summary>
        /// Gets the "FilesConfiguration" section of Files.config 
        /// </summary>
        protected virtual FilesConfiguration FilesConfig
        {
            get
            {
                return ((FilesConfiguration)System.Configuration.ConfigurationManager.GetSection("FilesConfiguration"));
            }
        }

        #endregion
    }
}
