/*
 * Polls for every model that is currently open: OnNext keeps a map of open models, filled by
 * OpenModel and emptied by CloseModel activities, and Execute, run on the interval handed to the
 * base class, fetches each mapped model's streams. The map is shared between the two paths and
 * guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Keeps the opened models in step with the server: every PollFrequencySec it runs
    /// FetchStreams for each model opened (OpenModel) and not yet closed (CloseModel).
    /// </summary>
    internal class GenericStrategy : AbstractStrategy
    {
        private IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        private readonly Dictionary<string, CacheModelMetadata> openModels = new Dictionary<string, CacheModelMetadata>(StringComparer.OrdinalIgnoreCase);

        private ModelPrefetcher prefetcher;

        internal GenericStrategy()
            : base(PacCacheManager.Instance.PollFrequencySec * 1000.0)
        {
            StartTimer();
        }

        public override void Execute()
        {
            List<CacheModelMetadata> models;
            lock (openModels)
            {
                // Copied under the lock so the slow fetches run without blocking OnNext.
                models = openModels.Values.ToList();
            }

            foreach (var model in models)
            {
                try
                {
                    // One prefetcher is made on first use and reused for every model and every
                    // later run.
                    if (prefetcher == null)
                    {
                        prefetcher = new ModelPrefetcher();
                    }

                    prefetcher.FetchStreams(model);
                }
                catch (Exception e)
                {
                    // A failure is logged and the loop goes on with the next model.
                    context.GetLogger().Error(e);
                }
            }
        }

        public override void OnNext(ActivityInfo value)
        {
            string[] fields = value.ContextFields;
            // Activities with no model field return here without reaching the base OnNext.
            if (fields.Length < 2 || string.IsNullOrWhiteSpace(fields[1]))
            {
                return;
            }

            lock (openModels)
            {
                // A repeated OpenModel keeps the first entry; a CloseModel for an unknown model
                // does nothing.
                if (value.Activity == Activity.OpenModel && !openModels.ContainsKey(fields[1]))
                {
                    openModels.Add(fields[1], new CacheModelMetadata(fields[0], fields[1]));
                }
                else if (value.Activity == Activity.CloseModel)
                {
                    openModels.Remove(fields[1]);
                }
            }

            base.OnNext(value);
        }
    }
}
