using System;
using System.Globalization;
using Autodesk.RevitServer.Storage.Configuration;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Abstract base class for data storage implementations.
    /// </summary>
    public abstract class BaseDataStorage
    {
        /// <summary>
        /// Creates the key path url which represents the location for a model data object.
        /// </summary>
        /// <param name="projectId">The project id which contains the model data object.</param>
        /// <param name="modelId">The model id which contains the model data object.</param>
        /// <param name="key">The name or identifier of model data.</param>
        /// <returns>
        /// A key path url, e.g. projects/<projectId>/models/<modelguid>/data/<key>
        /// </returns>
        public string CreateKey(Guid projectId, Guid modelId, string key)
        {
            // The format string comes from configuration; its placeholders take projectId, modelId
            // and key in that order, and invariant culture keeps the Guid and number text the same
            // on every machine.
            return string.Format(
                CultureInfo.InvariantCulture,
                StorageConfiguration.Section.KeyPath.ModelDataFormat,
                projectId,
                modelId,
                key);
        }

        /// <summary>
        /// Creates the key path url which represents the location for a model data object.
        /// </summary>
        /// <param name="modelId">The model id which contains the model data object.</param>
        /// <param name="key">The name or identifier of model data.</param>
        /// <returns>
        /// A key path url, e.g. models/<modelId>/<key>
        /// </returns>
        public string CreateKey(Guid modelId, string key)
        {
            // Uses the publish format, whose placeholders take modelId then key; no project id is
            // part of this key.
            return string.Format(
                CultureInfo.InvariantCulture,
                StorageConfiguration.Section.KeyPath.PublishModelDataFormat,
                modelId,
                key);
        }
    }
}
