namespace Autodesk.Dorvanex
{
    using System;

    using Unity;

    /// <summary>
    /// Represents a concrete type that supports <see cref="IExecutionContext" />
    /// </summary>
    public class ExecutionContext : IExecutionContext, IDisposable
    {
        #region IExecutionContext Implementation
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionContext"/> class.
        /// </summary>
        /// <param name="container">The unity container.</param>
        /// <exception cref="System.ArgumentNullException">Thrown
        /// if <paramref name="container"/> is null.
        /// </exception>
        public ExecutionContext(IUnityContainer container)
        {
            // The container is owned from here on: disposing this context disposes it too.
            Guard.IsNull(container, "unity container");

            Container = container;
        }

        /// <summary>
        /// Gets a value indicating the container in use
        /// within a given execution context.
        /// </summary>
        public IUnityContainer Container { get; private set; }

        /// <summary>
        /// Gets the execution context that is the parent of
        /// the current context. This values is null, if the
        /// context does not have a parent.
        /// </summary>
        public IExecutionContext Parent
        {
            get
            {
                // The parent is resolved lazily, once, from the parent container. A root container
                // leaves this null on every read.
                if (this._parent == null && this.Container.Parent != null)
                {
                    // This relies on the parent container having IExecutionContext registered.
                    // What comes back depends on that registration's lifetime.
                    this._parent = this.Container.Parent.Resolve<IExecutionContext>();
                }

                return this._parent;
            }
        }

        /// <summary>
        /// Creates a new execution context that is bound
        /// to the current context as its parent. Edits made
        /// to the child context are relayed to this
        /// instance.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="IExecutionContext"/> containing
        /// the new child context.
        /// </returns>
        public IExecutionContext CreateChildContext()
        {
            // The child container inherits the parent's registrations; hierarchical-lifetime types
            // get fresh instances per child.
            IUnityContainer childContainer = this.Container.CreateChildContainer();

            // The child context is built by the container, not with new, so IExecutionContext must
            // be registered for the child to resolve it.
            return childContainer.Resolve<IExecutionContext>();
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Performs any necessary clean-up work, wrapping up execution.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected anymore.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat Dispose calls return early, so the container is disposed at most once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (this.Container != null)
            {
                this.Container.Dispose();
                // After disposal Container is null, so extension methods that use the context
                // throw NullReferenceException.
                this.Container = null;
            }
        }
        #endregion

        #region Non-Public Data Members
        private bool _disposed;
        private IExecutionContext _parent;
        #endregion
    }
}
