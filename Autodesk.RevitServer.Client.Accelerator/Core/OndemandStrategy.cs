/*
 * Fetches one model's streams as soon as that model is opened: each matching OpenModel activity
 * starts Execute on a thread-pool task, which builds a new prefetcher for the model's project and
 * model ids.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Brings one opened model up to date at once: when its OpenModel activity arrives, it runs
    /// FetchStreams for the model in the background.
    /// </summary>
    internal class OndemandStrategy : AbstractStrategy
    {
        private IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        private readonly CacheModelMetadata metadata;

        internal OndemandStrategy(string projectGuid, string modelGuid, string majorVersion, string minorVersion, string episodeGuid, string clientModelGuid, string readOption)
        {
            ModelGuid = modelGuid;
            metadata = new CacheModelMetadata(projectGuid, modelGuid);
        }

        public string ModelGuid { get; private set; }

        public override void Execute()
        {
            try
            {
                // Errors are caught and logged here, so the background task never ends faulted.
                new ModelPrefetcher().FetchStreams(metadata);
            }
            catch (Exception e)
            {
                context.GetLogger().Error(e);
            }
        }

        public override void OnNext(ActivityInfo value)
        {
            string[] fields = value.ContextFields;
            // Fires only while the strategy is neither paused nor disposed, and only for its own
            // model, compared case-insensitively; each repeated OpenModel starts another fetch.
            if (value.Activity == Activity.OpenModel && !Paused && !Disposed && fields.Length > 1 &&
                string.Equals(fields[1], ModelGuid, StringComparison.OrdinalIgnoreCase))
            {
                Task.Run(() => Execute());
            }

            base.OnNext(value);
        }
    }
}
