using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Accelerator.Core.Util
{
    /// <summary>
    /// The versions of one model recorded in the cache.
    /// </summary>
    public interface ICacheModelManager
    {
        /// <summary>
        /// The highest recorded version; null when none is recorded.
        /// </summary>
        ModelVersion LatestVersion { get; }

        /// <summary>
        /// Records the versions of the map.
        /// </summary>
        void Append(ModelDataResourceMap modelMap);

        /// <summary>
        /// Drops the recorded versions that the map (the server's full history) does not list.
        /// </summary>
        void RemoveObsolete(ModelDataResourceMap modelMap);

        /// <summary>
        /// Drops every recorded version.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// Cache helpers of the accelerator.
    /// </summary>
    public static class PACHelper
    {
        /// <summary>
        /// The version record of a model: the file "model.ver" in its first cache location (the
        /// central cache when it has none). One line a version: number, episode, client model id.
        /// </summary>
        public static ICacheModelManager GetCacheModelManager(string centralCache, Guid modelGuid, IList<string> cacheLocations)
        {
            var folder = cacheLocations != null && cacheLocations.Count > 0 ? cacheLocations[0] : centralCache;
            return new CacheModelManager(Path.Combine(folder, modelGuid + ".ver"));
        }

        private class CacheModelManager : ICacheModelManager
        {
            private readonly string versionFile;

            private readonly List<ModelVersion> versions = new List<ModelVersion>();

            internal CacheModelManager(string versionFile)
            {
                this.versionFile = versionFile;
                if (File.Exists(versionFile))
                {
                    foreach (var line in File.ReadAllLines(versionFile))
                    {
                        var fields = line.Split(' ');
                        int number;
                        Guid episode, clientModel;
                        if (fields.Length == 3 && int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out number) &&
                            Guid.TryParse(fields[1], out episode) && Guid.TryParse(fields[2], out clientModel))
                        {
                            versions.Add(new ModelVersion(new VersionNumber(number),
                                new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(episode)), new GUIDValue(clientModel))));
                        }
                    }
                }
            }

            public ModelVersion LatestVersion
            {
                get { return versions.OrderByDescending(v => v.Version.Version).FirstOrDefault(); }
            }

            public void Append(ModelDataResourceMap modelMap)
            {
                foreach (var version in modelMap.Keys)
                {
                    if (!versions.Any(v => Same(v, version)))
                    {
                        versions.Add(version);
                    }
                }

                Save();
            }

            public void RemoveObsolete(ModelDataResourceMap modelMap)
            {
                versions.RemoveAll(v => !modelMap.Keys.Any(k => Same(k, v)));
                Save();
            }

            public void Clear()
            {
                versions.Clear();
                if (File.Exists(versionFile))
                {
                    File.Delete(versionFile);
                }
            }

            private static bool Same(ModelVersion a, ModelVersion b)
            {
                return a.Version.Version == b.Version.Version && Equals(a.HistoryCheckInfo.LatestEpisodeGuid, b.HistoryCheckInfo.LatestEpisodeGuid);
            }

            private void Save()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(versionFile));
                File.WriteAllLines(versionFile, versions.OrderBy(v => v.Version.Version).Select(v => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
                    v.Version.Version, v.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID, v.HistoryCheckInfo.ClientModelId == null ? Guid.Empty : v.HistoryCheckInfo.ClientModelId.GUID)));
            }
        }
    }
}
