/*
 * Groups the file system storage settings: a path element holding the data root and a messageStore
 * element holding the message root, both read by FileSystemDataStorage.
 */
using Autodesk.RevitServer.Storage.MessageStore;
using System.Configuration;

namespace Autodesk.RevitServer.Storage.FileSystem
{
    internal class FileSystemConfiguration : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false)]
        public FileSystemPathElement Path => (FileSystemPathElement)this["path"];

        [ConfigurationProperty("messageStore", IsRequired = false)]
        public MessageStoreElement MessageStore => (MessageStoreElement)this["messageStore"];
    }

}
