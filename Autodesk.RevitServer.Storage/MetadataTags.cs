namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Common metadata tags.
    /// </summary>
    public static class MetadataTags
    {
        /// <summary>
        /// Identifies the name of the node where data object is hosted.
        /// </summary>
        public const string DataLocation = "DataLocation";

        /// <summary>
        /// Identifies the name of the AWS region where data object is hosted.
        /// </summary>
        public const string Region = "Region";

        /// <summary>
        /// Identifies the temporary credentials of the request.
        /// </summary>
        public const string TemporaryCredentials = "TemporaryCredentials";

        /// <summary>
        /// Gets the value identifier by <paramref name="tag"/> from <see cref="IRequest.Metadata"/>
        /// if it exists, default value otherwise.
        /// </summary>
        /// <typeparam name="T">Type of the metadata value.</typeparam>
        /// <param name="request">The request.</param>
        /// <param name="tag">The tag identifier.</param>
        /// <param name="value">The value of the tag</param>
        /// <returns>Returns true if <paramref name="tag"/> identifies a value.</returns>
        public static bool TryGetValue<T>(IRequest request, string tag, out T value)
        {
            // Both arguments are required; a missing tag yields false and default(T), not an
            // exception.
            Guard.IsNull(request, "request");
            Guard.IsNull(tag, "tag");

            value = default(T);

            object metadataValue;
            if (request.Metadata.TryGetValue(tag, out metadataValue))
            {
                // A direct cast throws InvalidCastException if the stored value is not a T, and a
                // stored null passes only for reference or nullable T.
                value = (T)metadataValue;
                return true;
            }

            return false;
        }
    }
}
