namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Acquisition type for S3 credentials.
    /// </summary>
    internal enum S3CredentialType
    {
        /// <summary>
        /// Basic (access key, secret key) detection.
        /// </summary>
        Basic,

        /// <summary>
        /// Environment detection.
        /// </summary>
        Environment,

        /// <summary>
        /// Instance profile detection.
        /// </summary>
        InstanceProfile
    }
}
