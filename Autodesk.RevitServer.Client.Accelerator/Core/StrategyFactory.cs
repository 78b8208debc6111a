/*
 * Builds Pac strategies behind the IPacStrategy interface, and every call returns a new instance,
 * so callers never share strategy state through this factory.
 */
namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// A factory class for strategies.
    /// </summary>
    public class StrategyFactory
    {
        /// <summary>
        /// Takes no arguments, so the strategy it returns carries no project, model or episode
        /// identity.
        /// </summary>
        public IPacStrategy CreateGenericStrategy()
        {
            return new GenericStrategy();
        }

        /// <summary>
        /// Create ondemand sync strategy
        /// </summary>
        public IPacStrategy CreateOndemandStrategy(
            string projectGuid,
            string modelGuid,
            string majorVersion,
            string minorVersion,
            string episodeGuid,
            string clientModelGuid,
            string readOption)
        {
            // The seven identifiers pass through unchanged and in the same order, with no null or
            // blank checks here.
            return new OndemandStrategy(
                projectGuid,
                modelGuid,
                majorVersion,
                minorVersion,
                episodeGuid,
                clientModelGuid,
                readOption);
        }
    }
}
