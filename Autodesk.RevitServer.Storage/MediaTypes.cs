namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Helpers for media types.
    /// </summary>
    public static class MediaTypes
    {
        /// <summary>
        /// Media type for JSON data.
        /// </summary>
        public const string ApplicationJson = "application/json";

        /// <summary>
        /// Default implicit media type if type cannot be determined.
        /// </summary>
        public const string ApplicationOctetStream = "application/octet-stream";

        /// <summary>
        /// POST from an HTML form for example.
        /// </summary>
        public const string ApplicationFormUrlEncoded = "application/x-www-form-urlencoded";

        /// <summary>
        /// Media type for XML.
        /// </summary>
        public const string ApplicationXml = "application/xml";

        /// <summary>
        /// JPEG image.
        /// </summary>
        public const string ImageJpg = "image/jpeg";

        /// <summary>
        /// PNG Image.
        /// </summary>
        public const string ImagePng = "image/png";

        /// <summary>
        /// Media type for text JSON data.
        /// </summary>
        public const string TextJson = "text/json";

        /// <summary>
        /// Media type for text XML data.
        /// </summary>
        public const string TextXml = "text/xml";
    }
}
