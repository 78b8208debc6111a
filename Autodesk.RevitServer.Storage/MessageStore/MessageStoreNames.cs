namespace Autodesk.RevitServer.Storage.MessageStore
{
    /// <summary>
    /// Names used when configuring the message store.
    /// </summary>
    internal static class MessageStoreNames
    {
        /// <summary>
        /// The message store element.
        /// </summary>
        public const string MessageStoreElement = "messageStore";

        /// <summary>
        /// The root attribute name.
        /// </summary>
        public const string RootAttribute = "root";
    }
}
