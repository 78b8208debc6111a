using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Where one model's cache lives: the model folder under the cache root (root/model). A
    /// version's file is fetched to root/model/episode/resource, which GetStream serves as
    /// GetStream(model, episode, episode + "/" + resource).
    /// </summary>
    public class CacheModelMetadata
    {
        private static IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        public CacheModelMetadata(string projectGuid, string modelGuid)
        {
            ProjectGuid = projectGuid;
            ModelGuid = modelGuid;
            ProjectLocation = PacCacheManager.Instance.RootCachePath;
            CacheLocations = new List<string> { Path.Combine(ProjectLocation, modelGuid) };
        }

        public string ModelGuid { get; private set; }

        public string ProjectGuid { get; private set; }

        public string ProjectLocation { get; private set; }

        public List<string> CacheLocations { get; private set; }

        /// <summary>
        /// The locations that need the resource, one per cache location.
        /// </summary>
        public List<string> GetCacheModelResourceLocations(string resourceFileName)
        {
            return CacheLocations.Select(location => Path.Combine(location, resourceFileName)).ToList();
        }

        public void LogCacheLocations(string caller)
        {
            context.GetLogger().InfoFormat("{0}: model {1} cache locations: {2}", caller, ModelGuid, string.Join(", ", CacheLocations));
        }
    }
}
