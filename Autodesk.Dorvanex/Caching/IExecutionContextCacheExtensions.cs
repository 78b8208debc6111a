namespace Autodesk.Dorvanex.Caching
{
    using Unity;

    /// <summary>
    /// Provides helper methods for accessing an object cache within a <see cref="IExecutionContext" /> instance.
    /// </summary>
    public static class IExecutionContextCacheExtensions
    {
        /// <summary>
        /// Retrieves an <see cref="IObjectCache" /> that is associated with a given <see cref="IExecutionContext" />.
        /// </summary>
        /// <param name="context">The execution context to search.</param>
        /// <returns>An instance of <see cref="IObjectCache" /> if present, otherwise null.</returns>
        public static IObjectCache GetObjectCache(this IExecutionContext context)
        {
            // Unlike the logger getters, this returns null rather than a silent object when
            // nothing is registered, so callers must check for null.
            if (!context.Container.IsRegistered<IObjectCache>())
            {
                return null;
            }

            return context.Container.Resolve<IObjectCache>();
        }
    }
}
