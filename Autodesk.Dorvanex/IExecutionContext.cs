using Unity;
using System;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Represents an execution context.
    /// </summary>
    /// <remarks>
    /// Contexts are associated with an element on a call chain in which the context was created.
    /// </remarks>
    public interface IExecutionContext : IDisposable
    {
        /// <summary>
        /// Represents the Unity container for this context.
        /// </summary>
        IUnityContainer Container { get; }

        /// <summary>
        /// Creates a context that inherits from this context.
        /// </summary>
        /// <returns></returns>
        IExecutionContext CreateChildContext();

        /// <summary>
        /// The context that was used to create this context.
        /// </summary>
        IExecutionContext Parent { get; }
    }
}
