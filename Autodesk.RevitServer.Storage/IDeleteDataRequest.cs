namespace Autodesk.RevitServer.Storage
{
    using System;

    /// <summary>
    /// This interface wraps the parameters used to delete the data content.
    /// </summary>
    public interface IDeleteDataRequest : IRequest
    {
        /// <summary>
        /// The url of the data.
        /// </summary>
        Uri Uri { get; set; }
    }
}
