using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// This is a class for the simple strategy such as a notification. There is no need to interact with Revit.
    /// </summary>
    internal class SimpleStrategy : AbstractStrategy
    {
        /// <summary>
        /// This context is used only for debug tracing of the observer calls.
        /// </summary>
        IExecutionContext context = Autodesk.Dorvanex.ApplicationServices.Context.CreateChildContext();

        internal SimpleStrategy()
        {
        }

        /// <summary>
        /// Overridden method implementation
        /// </summary>
        public override void Execute()
        {
            // Execute only traces. Any reaction to activities comes from the base OnNext and
            // OnCompleted.
            context.GetLogger().Debug("SimpleStrategy: Execute");
        }

        /// <summary>
        /// Overridden method implementation
        /// </summary>
        public override void OnNext(ActivityInfo value)
        {
            context.GetLogger().Debug("SimpleStrategy: OnNext");
            // The debug line is written before delegating, so it still appears when the base
            // handling throws.
            base.OnNext(value);
        }

        /// <summary>
        /// Overridden method implementation
        /// </summary>
        public override void OnCompleted()
        {
            context.GetLogger().Debug("SimpleStrategy: OnCompleted");
            base.OnCompleted();
        }
    }
}
