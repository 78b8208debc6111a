using System.Collections.Generic;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Represents a runnable application.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Initializes the application.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="properties"></param>
        void Initialize(IExecutionContext context, IDictionary<string, object> properties);
    }
}
