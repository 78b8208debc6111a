/*
 * Hosts a model server over a temporary folder for each test, lays out model versions as folders
 * named by version number and episode guid, and reads them back through the buffered and streamed
 * WCF proxies. Each test gets a fresh root and host from the constructor. Dispose closes the host
 * before deleting the root, so the folders are only removed once the service has stopped.
 * AddVersion runs before a read, because the server answers from the folders that exist when the
 * call arrives. Read always asks for everything from the given version up to MaxModelVersion.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Xunit;

namespace Tests.Contract
{
    /// <summary>
    /// The contract over basicHttp against the model-server stand-in: a read's round trip, the faults,
    /// and the buffered proxy's quota that sends large reads to the streamed proxy.
    /// </summary>
    public class ContractTests : IDisposable
    {
        /// <summary>
        /// Every test's host listens on this one node. xUnit runs the tests of one class one after
        /// another, so each Dispose frees the node before the next constructor opens it.
        /// </summary>
        private const string Node = "127.0.0.1:18731";
        /// <summary>
        /// Version -1 with an invalid episode is what a client with no local copy holds. A read
        /// from it returns every version on disk, as the first test checks with versions 1 and 2.
        /// </summary>
        private static readonly ModelVersion First = new ModelVersion(new VersionNumber(-1), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, new GUIDValue(Guid.NewGuid())));
        /// <summary>
        /// A new folder name per instance, so tests never see each other's models.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "contract-" + Guid.NewGuid());
        private readonly ServiceHost host;

        public ContractTests()
        {
            host = ModelServer.ModelServer.Start(new ModelServer.ModelServer(root), Node);
        }

        public void Dispose()
        {
            host.Close();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Writes each file with the content "&lt;name&gt; of &lt;version&gt;". For example, a.dat
        /// in version 2 holds "a.dat of 2", which the data URI check reads back. The returned
        /// episode guid is the second half of the folder name, and a read returns it as
        /// LatestEpisodeGuid.
        /// </summary>
        private Guid AddVersion(Guid model, int version, params string[] files)
        {
            var episode = Guid.NewGuid();
            var folder = Directory.CreateDirectory(Path.Combine(root, model.ToString(), version + "_" + episode)).FullName;
            foreach (var file in files)
            {
                File.WriteAllText(Path.Combine(folder, file), file + " of " + version);
            }
            return episode;
        }

        private static ServiceModelSessionToken Token(Guid model)
        {
            // Only the model guid matters to these tests; the other fields are fixed text and
            // fresh guids.
            return new ServiceModelSessionToken(new ModelIdentity(new GUIDValue(model)), "PAC", "user", "token", "machine", Guid.NewGuid().ToString(), null, null, Guid.NewGuid().ToString());
        }

        private static ModelDataResourceMap Read(IClientProxy<IModelService> proxy, Guid model, ModelVersion from, out ModelDataAccessToken accessToken)
        {
            bool hud;
            // The hud flag is discarded. The access token is what the later GetDataURI and
            // EndReadData calls need.
            return proxy.Proxy.BeginReadData(Token(model), from, ModelVersion.MaxModelVersion, out accessToken, out hud, ReadDataOption.Read);
        }

        [Fact]
        public void ReadRoundTripsVersionsFilesAndDataUris()
        {
            var model = Guid.NewGuid();
            var episode1 = AddVersion(model, 1, "a.dat", "b.dat");
            var episode2 = AddVersion(model, 2, "a.dat");
            using (var proxy = ProxyProvider.Instance.GetBufferedProxy<IModelService>(Node, isSingleDomain: false))
            {
                ModelDataAccessToken accessToken;
                var map = Read(proxy, model, First, out accessToken);
                // A read that has versions to return hands out a real access token rather than the
                // no-update token.
                Assert.NotEqual(ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid, accessToken.AccessGuid);
                Assert.Equal(new[] { 1, 2 }, map.Keys.Select(v => v.Version.Version));
                Assert.Equal(new[] { episode1, episode2 }, map.Keys.Select(v => v.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID));
                // Version 1 was written with a.dat and b.dat, so its resource map lists both in
                // that order.
                Assert.Equal(new[] { "a.dat", "b.dat" }, map.Values.First().Keys.Select(r => r.ResourceFileName));

                // The data URI, resolved under the configuration's DataLocation, is the version's file.
                var configuration = proxy.Proxy.GetRevitServerStorageConfiguration(Token(model));
                // The last version holds only a.dat, so Single picks its one resource.
                var uri = proxy.Proxy.GetDataURI(Token(model), accessToken, map.Values.Last().Keys.Single());
                Assert.Equal("fileSystem", configuration.ProviderName);
                // The URI path starts with a slash. It is trimmed so that Path.Combine does not
                // treat it as rooted and drop DataLocation.
                Assert.Equal("a.dat of 2", File.ReadAllText(Path.Combine(configuration.Attributes["DataLocation"], uri.AbsolutePath.TrimStart('/'))));

                // Once the read is closed its token is refused; the client at the latest version gets no update.
                proxy.Proxy.EndReadData(Token(model), accessToken, Guid.Empty);
                Assert.Throws<FaultException>(() => proxy.Proxy.GetDataURI(Token(model), accessToken, map.Values.Last().Keys.Single()));
                // Reading again from the latest version returned by the first read leaves nothing
                // to send.
                Read(proxy, model, map.Keys.Last(), out accessToken);
                Assert.Equal(ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid, accessToken.AccessGuid);
            }
        }

        [Fact]
        public void MissingModelAndRolledBackHistoryCrossTheWireAsTypedFaults()
        {
            var model = Guid.NewGuid();
            var episode = AddVersion(model, 1, "a.dat");
            using (var proxy = ProxyProvider.Instance.GetBufferedProxy<IModelService>(Node, isSingleDomain: false))
            {
                ModelDataAccessToken accessToken;
                // This model guid has no folder under root.
                Assert.Throws<FaultException<ModelMissingFault>>(() => Read(proxy, Guid.NewGuid(), First, out accessToken));

                // The server replaced version 1 by another episode: the client's version 1 no longer fits.
                Directory.Move(Path.Combine(root, model.ToString(), "1_" + episode), Path.Combine(root, model.ToString(), "1_" + Guid.NewGuid()));
                // The client still holds version 1 with the old episode guid, which no longer
                // matches the renamed folder.
                var held = new ModelVersion(new VersionNumber(1), new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(episode)), new GUIDValue(Guid.NewGuid())));
                Assert.Throws<FaultException<ModelIncompatibleRollbackFault>>(() => Read(proxy, model, held, out accessToken));
            }
        }

        [Fact]
        public void LargeReadExceedsTheBufferedQuotaAndComesThroughTheStreamedProxy()
        {
            var model = Guid.NewGuid();
            // 400 resource names make a resource map large enough for the reply to exceed the
            // buffered binding's quota.
            AddVersion(model, 1, Enumerable.Range(0, 400).Select(i => "resource-" + i + ".dat").ToArray());
            ModelDataAccessToken accessToken;
            using (var proxy = ProxyProvider.Instance.GetBufferedProxy<IModelService>(Node, isSingleDomain: false))
            {
                // The quota failure surfaces on the client as QuotaExceededException, not as a
                // FaultException.
                Assert.Throws<QuotaExceededException>(() => Read(proxy, model, First, out accessToken));
            }
            using (var proxy = ProxyProvider.Instance.GetStreamedProxy<IModelService>(Node, isSingleDomain: false))
            {
                // The streamed proxy carries the same reply, with all 400 resources under the
                // single version.
                Assert.Equal(400, Read(proxy, model, First, out accessToken).Values.Single().Count);
            }
        }
    }
}
