namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// This interface wraps the parameters used to fetch the content.
    /// </summary>
    public interface IGetPublishModelDataRequest : IRequest
    {
        /// <summary>
        /// The unique identifier of the model.
        /// </summary>
        System.Guid ModelId { get; set; }

        /// <summary>
        /// The type of the data.
        /// </summary>
        string Key { get; set; }
    }
}
