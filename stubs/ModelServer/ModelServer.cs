// Stand-in for the model server, the host that keeps the models and hands their versions to the
// accelerator. It serves IModelService over basicHttp at http://<node>/ModelService from a folder:
//   <folder>/<modelGuid>/<version>_<episodeGuid>/<files>
// one folder per model, one per version (named by its number and the episode that made it), the
// version's files in it. The data URIs it hands out are file URIs relative to <folder> (the storage
// configuration names the fileSystem provider with <folder> as DataLocation) or, given an S3 URL and
// bucket, URLs presigned by that S3 server for the file, which is put there first.
// Start: mono ModelServer.exe <folder> <node, e.g. 127.0.0.1:8731> [<S3 service URL> <bucket>]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;

namespace ModelServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ModelServer : IModelService
    {
        private readonly string root;
        private readonly AmazonS3Client s3;
        private readonly string bucket;
        /// <summary>The open reads: access guid to model guid.</summary>
        private readonly ConcurrentDictionary<Guid, Guid> openReads = new ConcurrentDictionary<Guid, Guid>();

        public ModelServer(string root, string s3ServiceUrl = null, string bucket = null)
        {
            this.root = Path.GetFullPath(root);
            if (s3ServiceUrl != null)
            {
                var credentials = new BasicAWSCredentials(Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID") ?? "test",
                                                          Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY") ?? "test");
                s3 = new AmazonS3Client(credentials, new AmazonS3Config { ServiceURL = s3ServiceUrl, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
                this.bucket = bucket;
                s3.PutBucket(bucket);
            }
        }

        /// <summary>Serves the model service at http://node/ModelService until the host is closed.</summary>
        public static ServiceHost Start(ModelServer server, string node)
        {
            var host = new ServiceHost(server);
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            host.AddServiceEndpoint(typeof(IModelService), binding, ProxyProvider.ServiceAddress<IModelService>(node));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("usage: ModelServer.exe <folder> <node, e.g. 127.0.0.1:8731> [<S3 service URL> <bucket>]");
                Environment.Exit(2);
            }
            var server = args.Length == 4 ? new ModelServer(args[0], args[2], args[3]) : new ModelServer(args[0]);
            Start(server, args[1]);
            Console.WriteLine("Model server for " + server.root + " at " + ProxyProvider.ServiceAddress<IModelService>(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public RevitServerStorageConfiguration GetRevitServerStorageConfiguration(ServiceSessionToken sessionToken)
        {
            var attributes = new Dictionary<string, string>();
            if (s3 == null)
            {
                attributes.Add("DataLocation", root);
            }
            return new RevitServerStorageConfiguration { ProviderName = s3 == null ? "fileSystem" : "S3", Attributes = attributes };
        }

        public ModelDataResourceMap BeginReadData(ServiceModelSessionToken sessionToken, ModelVersion fromVersion, ModelVersion toVersion,
                                                  out ModelDataAccessToken accessToken, out bool showHudNotification, ReadDataOption option)
        {
            var modelGuid = sessionToken.ModelIdentity.IdentityGUID.GUID;
            var versions = Versions(modelGuid);
            var held = fromVersion.Version.Version;
            // The version the client holds must still be in the history, made by the same episode.
            if (held >= 0 && !versions.Any(v => v.Number == held && v.Episode.Equals(fromVersion.HistoryCheckInfo.LatestEpisodeGuid)))
            {
                throw new FaultException<ModelIncompatibleRollbackFault>(new ModelIncompatibleRollbackFault(),
                    "Version " + held + " of model " + modelGuid + " is no longer in its history.");
            }

            showHudNotification = false;
            var map = new ModelDataResourceMap();
            foreach (var version in versions.Where(v => v.Number > held && v.Number <= toVersion.Version.Version))
            {
                var resources = new Dictionary<ModelDataResourceInfo, ModelDataResourceMetadata>();
                foreach (var file in Directory.GetFiles(version.Folder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    resources.Add(new ModelDataResourceInfo(new VersionNumber(version.Number), Path.GetFileName(file)), new ModelDataResourceMetadata());
                }
                map.Add(new ModelVersion(new VersionNumber(version.Number), new ModelHistoryCheckInfo(version.Episode, fromVersion.HistoryCheckInfo.ClientModelId)), resources);
            }

            accessToken = ModelDataAccessToken.ModelDataAccessNoUpdateToken;
            if (map.Count > 0)
            {
                accessToken = new ModelDataAccessToken(Guid.NewGuid());
                openReads[accessToken.AccessGuid] = modelGuid;
            }
            Console.WriteLine("BeginReadData " + modelGuid + " after version " + held + ": " + map.Count + " version(s)");
            return map;
        }

        public Uri GetDataURI(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, ModelDataResourceInfo resourceInfo)
        {
            Guid modelGuid;
            if (!openReads.TryGetValue(accessToken.AccessGuid, out modelGuid) || modelGuid != sessionToken.ModelIdentity.IdentityGUID.GUID)
            {
                throw new FaultException("No read of this model is open under access token " + accessToken.AccessGuid + ".");
            }
            var version = Versions(modelGuid).FirstOrDefault(v => v.Number == resourceInfo.Version.Version);
            if (version == null)
            {
                throw new FaultException<ModelIncompatibleRollbackFault>(new ModelIncompatibleRollbackFault(),
                    "Version " + resourceInfo.Version + " of model " + modelGuid + " is no longer in its history.");
            }
            var key = modelGuid + "/" + Path.GetFileName(version.Folder) + "/" + resourceInfo.ResourceFileName;
            if (s3 == null)
            {
                return new Uri("file:///" + key);
            }

            var file = Path.Combine(version.Folder, resourceInfo.ResourceFileName);
            if (File.Exists(file))
            {
                s3.PutObject(new PutObjectRequest { BucketName = bucket, Key = key, FilePath = file });
            }
            return new Uri(s3.GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = bucket, Key = key, Verb = HttpVerb.GET, Protocol = Protocol.HTTP, Expires = DateTime.UtcNow.AddMinutes(15)
            }));
        }

        public void EndReadData(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, Guid clientGuid)
        {
            Guid modelGuid;
            openReads.TryRemove(accessToken.AccessGuid, out modelGuid);
        }

        private class StoredVersion
        {
            public int Number;
            public EpisodeGuid Episode;
            public string Folder;
        }

        /// <summary>The versions of a model in ascending order; a fault when the model is not here.</summary>
        private List<StoredVersion> Versions(Guid modelGuid)
        {
            var modelFolder = Path.Combine(root, modelGuid.ToString());
            if (!Directory.Exists(modelFolder))
            {
                throw new FaultException<ModelMissingFault>(new ModelMissingFault(), "Model " + modelGuid + " is not on the server.");
            }
            var versions = new List<StoredVersion>();
            foreach (var folder in Directory.GetDirectories(modelFolder))
            {
                var parts = Path.GetFileName(folder).Split('_');
                int number;
                Guid episode;
                if (parts.Length == 2 && int.TryParse(parts[0], out number) && Guid.TryParse(parts[1], out episode))
                {
                    versions.Add(new StoredVersion { Number = number, Episode = new EpisodeGuid(new GUIDValue(episode)), Folder = folder });
                }
            }
            return versions.OrderBy(v => v.Number).ToList();
        }
    }
}
