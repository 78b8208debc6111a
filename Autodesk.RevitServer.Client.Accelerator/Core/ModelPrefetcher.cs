/*
 * Downloads model revisions from the model service into a local cache, one version at a time.
 * FetchStreams checks for a valid login. It then asks BeginReadDataSafely for the versions newer
 * than the cache holds. That method handles a deleted model, a rolled-back model or an exceeded
 * quota before any download starts. Each version's resources are fetched by
 * ReadDataSafelyForOneVersion, which runs up to two Fetch calls at once, and the version is
 * appended to the cache only if every resource succeeded. The storage configuration, the logging
 * context and PacCacheManager.versionFileLock are static and shared by all instances and by the
 * parallel fetch tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Logging;
using Autodesk.RevitServer.Storage;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Utils;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Autodesk.Revit.RS.Accelerator.Core.Util;


namespace Autodesk.RevitServer.Client.Accelerator.Core
{
	public class ModelPrefetcher
	{
		/// <summary>
		/// Limits how many resource downloads of one version run at the same time; passed as
		/// MaxDegreeOfParallelism to Parallel.Invoke.
		/// </summary>
		private static readonly int numberOfParallelTasks = 2;
		/// <summary>
		/// Shared logging context for every instance; each queued Fetch gets its own child of it.
		/// </summary>
		private static IExecutionContext fetcherObjContext = global::Autodesk.Dorvanex.ApplicationServices.Context.CreateChildContext();
		/// <summary>
		/// User name placed in every session token built in this class.
		/// </summary>
		private static string pacUsername = "PAC";
		private static object sLockObjectForInitRSStorageConfiguration = new object();
		/// <summary>
		/// Filled at most once per process by getRSStorageConfiguration and then reused by every
		/// download; stays null until a call made with a valid login succeeds.
		/// </summary>
		private static RevitServerStorageConfiguration sRSStorageConfiguration = null;
		private static GUIDValue sPreIntroductionClientModelId = new GUIDValue(new Guid("2E8B291A-064B-473F-81C8-8DACD671E8AD"));
		/// <summary>
		/// Start version used when the cache is empty and for the full read after a rollback:
		/// version -1 with an invalid episode, paired with the fixed client model id that every
		/// version built here carries.
		/// </summary>
		private static ModelVersion pacFirstModelVer = new ModelVersion(new VersionNumber(-1), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, sPreIntroductionClientModelId));
		private string localCacheName;
		private string centralCacheName;
		internal string productPath;

		/// <summary>
		/// Lazily loads the shared storage configuration with a double-checked lock. Without a
		/// valid login it returns null and caches nothing, so a later call can try again. If the
		/// server call throws, the field stays null and the exception reaches the caller.
		/// fetcherThreadContext may be null; then only the logging is skipped.
		/// </summary>
		public static RevitServerStorageConfiguration getRSStorageConfiguration(IClientProxy<IModelService> proxy, IExecutionContext fetcherThreadContext)
		{
			if (sRSStorageConfiguration == null)
			{
				if (!PacAuth.Instance.IsValidLogin())
				{
					if (fetcherThreadContext != null)
					{
						fetcherThreadContext.GetLogger().Info("No active A360 login at this time; skipping getRSStorageConfiguration");
					}
					return null;
				}

				// The second null check under the lock makes callers that were waiting reuse the
				// configuration the first caller loaded, instead of calling the server again.
				lock (sLockObjectForInitRSStorageConfiguration)
				{
					if (sRSStorageConfiguration == null)
					{
						var operationGuid = Guid.NewGuid().ToString();
						var token = new ServiceSessionToken(pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, operationGuid);

						if (fetcherThreadContext != null)
						{
							fetcherThreadContext.GetLogger().Info("Calling GetRevitServerStorageConfiguration");
							fetcherThreadContext.GetLogger().Info(new Dictionary<string, object>() { { "OperationGuid", token.OperationGUID } });
						}
						// The providers' registrations (unity-skyscraper-storage) are loaded once, with the configuration.
						ProviderFactory.Configure();
						// Only a successful return is cached; ProviderFactory.Configure has
						// already run by then, and it runs again on the next attempt if this call
						// throws.
						sRSStorageConfiguration = proxy.Proxy.GetRevitServerStorageConfiguration(token);
					}
				}
			}
			return sRSStorageConfiguration;
		}

		/// <summary>
		/// Cache names are fixed here; productPath points to the Revit folder under the user's
		/// local application data.
		/// </summary>
		public ModelPrefetcher()
		{
			var localAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			this.productPath = System.IO.Path.Combine(localAppDataPath, "Autodesk", "Revit");
			LocalCacheName = "CollaborationCache";
			CentralCacheName = "PacCache";

			fetcherObjContext.GetLogger().Info("Successfully constructed a model prefetcher [TargetNode=" + PacCacheManager.Instance.TargetNode + "]");
		}

		internal string LocalCacheName
		{
			get { return this.localCacheName; }
			private set { this.localCacheName = value; }
		}
		internal string CentralCacheName
		{
			get { return this.centralCacheName; }
			private set { this.centralCacheName = value; }
		}

		internal string ProductPath
		{
			get { return this.productPath; }
			private set { productPath = value; }
		}

		/// <summary>
		/// Empties the cache of a model the server reports as missing. For each cache location it
		/// clears the model's cache manager and then dumps the directory. Success is logged only if
		/// every location was dumped; a failed location is not logged here.
		/// </summary>
		private void DumpCacheModel(CacheModelMetadata metadata, bool reCreateDir)
		{
			var isDumpSuccessful = true;
			foreach (var location in metadata.CacheLocations)
			{
				var centralCache = System.IO.Path.Combine(metadata.ProjectLocation, "PacCache");
				var modelCacheManager = PACHelper.GetCacheModelManager(centralCache, System.Guid.Parse(metadata.ModelGuid), metadata.CacheLocations);
				modelCacheManager.Clear();
				if (!FileUtils.DumpDirectory(location, null, 10, reCreateDir))
				{
					isDumpSuccessful = false;
				}
			}
			if (isDumpSuccessful)
			{
				fetcherObjContext.GetLogger().Info("The PAC cache of model " + metadata.ModelGuid + " has been cleaned up successfully!");
			}
		}
		/// <summary>
		/// Returns true only when at least one version was appended to the cache. It returns false
		/// with no login, when no map or no read token came back, when the server answers with the
		/// no-update token, or when the first version fails.
		/// </summary>
		public bool FetchStreams(CacheModelMetadata cacheMetadata)
		{
			if (!PacAuth.Instance.IsValidLogin())
			{
				fetcherObjContext.GetLogger().Info("No active A360 login at this time; skipping FetchStreams");
				return false;
			}

			cacheMetadata.LogCacheLocations("FetchStreams");

			ModelIdentity modelIdentity = new ModelIdentity(new GUIDValue(System.Guid.Parse(cacheMetadata.ModelGuid)));
			var centralCache = System.IO.Path.Combine(cacheMetadata.ProjectLocation, "PacCache");

			var modelCacheManager = PACHelper.GetCacheModelManager(centralCache, modelIdentity.IdentityGUID.GUID, cacheMetadata.CacheLocations);
			// With no version in the cache, every cache location is removed from PacCacheManager
			// before the download, which then starts from version -1.
			if (modelCacheManager.LatestVersion == null)
			{
				foreach (var location in cacheMetadata.CacheLocations)
				{
					PacCacheManager.Instance.Remove(location);
				}
			}

			ModelDataAccessToken accessToken = null;

			// get missing revisions
			ModelDataResourceMap resourceMap = BeginReadDataSafely(modelCacheManager, modelIdentity, cacheMetadata, out accessToken);

			var resourcesFetched = 0;
			// The rollback handler returns null, and a deleted model leaves the token null, so
			// both skip this block and the EndReadData below. A map from the quota handler comes
			// with its token and is processed here like a normal read.
			if (resourceMap != null && accessToken != null &&
				 accessToken.AccessGuid != ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid)
			{
				fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ExpectedVersionCount", resourceMap.Values.Count }, { "ModelGuid", cacheMetadata.ModelGuid } });

				foreach (var kvp in resourceMap)
				{
					// Fill up a temporary map with one version at a time so that 
					// we only update the database when a version is completely downloaded.
					if (ReadDataSafelyForOneVersion(kvp.Value, cacheMetadata, modelIdentity, accessToken, kvp.Key.HistoryCheckInfo.LatestEpisodeGuid))
					{
						var modelMapForOneVersion = new ModelDataResourceMap();
						modelMapForOneVersion.Add(kvp.Key, kvp.Value);
						// Same lock that guards RemoveObsolete in handleModelRollback, so
						// appending and pruning never touch the version file at the same time.
						lock (PacCacheManager.versionFileLock)
						{
							modelCacheManager.Append(modelMapForOneVersion);
						}

						resourcesFetched++;
					}
					else
					{
						fetcherObjContext.GetLogger().Warn("Failed to read data for " + kvp.Key);

						// One bad version invalidates the rest
						break;
					}
				}

				// Runs once after the loop, also after a break, to close the read session opened
				// by BeginReadDataSafely.
				EndReadData(cacheMetadata.ProjectGuid, modelIdentity, accessToken, null);

				fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ActualVersionCount", resourcesFetched }, { "ModelGuid", cacheMetadata.ModelGuid } });
			}

			return resourcesFetched > 0;
		}

		/// <summary>
		/// Downloads one resource into a temporary file and hands it to PacCacheManager. Only the
		/// first location is used to build the path. For example, first location C:\A\B gives
		/// central file C:\A\&lt;episode guid&gt;\B and temporary file C:\A\&lt;episode
		/// guid&gt;\B.tmp. A missing argument or an empty list gives INVALID_ARGUMENT. Any download
		/// failure gives SERVICE_ERROR. A null or throwing CopyExisting gives FETCH_FAILURE, and a
		/// non-null copy gives FETCH_SUCCESS.
		/// </summary>
		internal static PacStatusCode Fetch(List<string> locationsThatNeedFile, ServiceModelSessionToken sessionToken,
														ModelDataAccessToken dataAccessToken, ModelDataResourceInfo resourceInfo,
														EpisodeGuid episodeGuid, IExecutionContext fetcherThreadContext)
		{
			var fileExtension = ".tmp";
			var centralFile = string.Empty;

			var status = PacStatusCode.OK;

			if (locationsThatNeedFile != null && locationsThatNeedFile.Count >= 1 && dataAccessToken != null && sessionToken != null && resourceInfo != null)
			{
				var firstLocation = locationsThatNeedFile[0];

				var parentDirInfo = new DirectoryInfo(firstLocation);
				var centralCachePath = parentDirInfo.Parent.FullName;
				centralFile = System.IO.Path.Combine(centralCachePath, episodeGuid.GUIDValue.GUID.ToString(), parentDirInfo.Name);
				var tmpFile = centralFile + fileExtension;

				// A new buffered proxy is made for each resource and is disposed in the finally
				// block, whatever the outcome.
				var downloadProxy = PacUtils.BuildBufferedClientProxy();

				try
				{
					fetcherThreadContext.GetLogger().Info("Retrieving tmp file");
					fetcherThreadContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });

					try
					{
						getSignedURIAndDownloadResources(downloadProxy, sessionToken, dataAccessToken, resourceInfo, tmpFile, fetcherThreadContext);
					}
					catch (AggregateException e)
					{
						// Get base exception
						Exception ex = e;
						Exception innerException = ex.InnerException;
						while (innerException != null)
						{
							ex = innerException;
							innerException = ex.InnerException;
						}

						var requestException = ex as HttpRequestStatusException;

						// If 403 forbidden, retry once
						if (requestException != null && requestException.StatusCode == HttpStatusCode.Forbidden)
						{
							getSignedURIAndDownloadResources(downloadProxy, sessionToken, dataAccessToken, resourceInfo, tmpFile, fetcherThreadContext);
						}
						else
						{
							// not 403; rethrow
							throw;
						}
					}

					fetcherThreadContext.GetLogger().Info("Retrieved tmp file");
					fetcherThreadContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });

					// Move the tmp file to all the other locations in the cache
					// always keep the cached file fresh
					try
					{
						// The result depends only on whether CopyExisting returns an object; its
						// contents are not examined.
						var sharedCopyAvailable = PacCacheManager.Instance.CopyExisting(centralFile, tmpFile, true);
						status = (sharedCopyAvailable != null) ? PacStatusCode.FETCH_SUCCESS : PacStatusCode.FETCH_FAILURE;
					}
					catch (Exception e)
					{
						fetcherThreadContext.GetLogger().Warn(e);
						status = PacStatusCode.FETCH_FAILURE;
					}
				}
				catch (Exception e)
				{
					fetcherThreadContext.GetLogger().Warn(e);
					status = PacStatusCode.SERVICE_ERROR;
				}
				finally
				{
					// Close the client
					if (downloadProxy != null)
					{
						downloadProxy.Dispose();
						downloadProxy = null;
					}
				}
			}
			else
			{
				status = PacStatusCode.INVALID_ARGUMENT;
			}

			return status;
		}

		/// <summary>
		/// Works in two timed steps. First it gets a signed data URI from the model service. Then
		/// it downloads that URI into tmpFile through the storage provider named in the shared
		/// configuration, adding every configuration attribute to the request metadata. The
		/// download is waited on with no cancellation, so errors surface as an AggregateException.
		/// A null configuration makes the provider lookup throw.
		/// </summary>
		internal static void getSignedURIAndDownloadResources(IClientProxy<IModelService> downloadProxy, ServiceModelSessionToken sessionToken, ModelDataAccessToken dataAccessToken, ModelDataResourceInfo resourceInfo, string tmpFile, IExecutionContext fetcherThreadContext)
		{
			var stopWatchForDuration = new Stopwatch();
			stopWatchForDuration.Start();
			Uri dataUri = downloadProxy.Proxy.GetDataURI(sessionToken, dataAccessToken, resourceInfo);
			stopWatchForDuration.Stop();
			if (fetcherThreadContext != null)
			{
				fetcherThreadContext.GetLogger().Info("Duration of " + stopWatchForDuration.Elapsed + " to get URL for resourceInfo: " + resourceInfo);
			}

			stopWatchForDuration.Reset();
			stopWatchForDuration.Start();

			RevitServerStorageConfiguration storageConfiguration = getRSStorageConfiguration(downloadProxy, fetcherThreadContext);
			IDataStorage storage = ProviderFactory.CreateProvider(storageConfiguration.ProviderName);

			IGetDataRequest request = new GetDataRequest { Uri = dataUri };
			foreach (var attribute in storageConfiguration.Attributes)
			{
				request.Metadata.Add(attribute.Key, attribute.Value);
			}

			var task = storage.GetFileAsync(request, tmpFile, default(CancellationToken));

			task.Wait();

			stopWatchForDuration.Stop();
			if (fetcherThreadContext != null)
			{
				fetcherThreadContext.GetLogger().Info("Duration of " + stopWatchForDuration.Elapsed + " to get resourceInfo: " + resourceInfo);
			}
		}

		/// <summary>
		/// Handles a rollback by reading every version, from -1 to MaxModelVersion, over a streamed
		/// proxy. The map is used only to remove obsolete versions from the cache under the version
		/// lock. The read is always ended here when a token came back, and errors are only logged.
		/// It always returns null, so FetchStreams downloads nothing in this pass and returns
		/// false.
		/// </summary>
		private ModelDataResourceMap handleModelRollback(ModelIdentity modelIdentity, CacheModelMetadata cacheMetadata, out ModelDataAccessToken accessToken)
		{
			fetcherObjContext.GetLogger().Info("PAC is switching to streamed proxy to download all resources.");

			using (var streamedProxy = PacUtils.BuildStreamedClientProxy())
			{
				// Read the data from RS with server HUD notification
				var modelMap = new ModelDataResourceMap();

				var operationGuid = Guid.NewGuid().ToString();
				var sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, operationGuid, null, null, cacheMetadata.ProjectGuid);

				fetcherObjContext.GetLogger().Info("Calling BeginReadData");
				fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", modelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });
				accessToken = null;
				try
				{
					bool showHudNotification = false;	//in Windows, Backup hud always false as we manage our own hud notification
					modelMap = streamedProxy.Proxy.BeginReadData(sessionToken, pacFirstModelVer, ModelVersion.MaxModelVersion, out accessToken,
																									 out showHudNotification, ReadDataOption.Read);

					// Clean up obsolete data
					var centralCacheLocation = System.IO.Path.Combine(cacheMetadata.ProjectLocation, "PacCache");
					var modelCacheManager = PACHelper.GetCacheModelManager(centralCacheLocation, modelIdentity.IdentityGUID.GUID, cacheMetadata.CacheLocations);
					lock (PacCacheManager.versionFileLock)
					{
						modelCacheManager.RemoveObsolete(modelMap);
					}
				}
				catch (Exception e)
				{
					fetcherObjContext.GetLogger().Error(e);
				}
				finally
				{
					try
					{
						if (accessToken != null)
						{
							EndReadData(cacheMetadata.ProjectGuid, modelIdentity, accessToken, streamedProxy);
						}
					}
					catch (Exception ex)
					{
						fetcherObjContext.GetLogger().Warn(ex);
					}

					fetcherObjContext.GetLogger().Info("PAC finished downloading all resources from server.");
				}

				return null;
			}
		}

		/// <summary>
		/// Repeats the same version range over a streamed proxy after a quota error. On success the
		/// map and token go back to FetchStreams, which downloads the resources and ends the read.
		/// On failure the read is ended here if a token exists, and the new empty map is returned.
		/// </summary>
		private ModelDataResourceMap handleQuotaExceeded(string projectGuid, ModelIdentity modelIdentity, ModelVersion fromVer, ModelVersion toVer, out ModelDataAccessToken accessToken)
		{
			fetcherObjContext.GetLogger().Info("PAC is switching to streamed proxy to download version.");

			using (var streamedProxy = PacUtils.BuildStreamedClientProxy())
			{
				accessToken = null;
				var modelMap = new ModelDataResourceMap();

				var operationGuid = Guid.NewGuid().ToString();
				var sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, operationGuid, null, null, projectGuid);
				try
				{
					// Read the data from RS with server HUD notification
					modelMap = BeginReadData(streamedProxy, fromVer, toVer, sessionToken, out accessToken);

					fetcherObjContext.GetLogger().Info("PAC finished downloading resources from server.");
				}
				catch (Exception e)
				{
					fetcherObjContext.GetLogger().Error(e);
					if (accessToken != null)
					{
						EndReadData(projectGuid, modelIdentity, accessToken, streamedProxy);
					}
				}

				return modelMap;
			}
		}

		/// <summary>
		/// Wraps the service call with logging only; every exception goes to the caller, which
		/// decides by its type what to do.
		/// </summary>
		private ModelDataResourceMap BeginReadData(IClientProxy<IModelService> clientProxy, ModelVersion fromVer, ModelVersion toVer,
																 ServiceModelSessionToken sessionToken, out ModelDataAccessToken accessToken)
		{
			ModelDataResourceMap modelMap = new ModelDataResourceMap();
			bool showHudNotification = false;	//in Windows, Backup hud always false as we manage our own hud notification

			fetcherObjContext.GetLogger().Info("Calling BeginReadData");
			fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });
			modelMap = clientProxy.Proxy.BeginReadData(sessionToken, fromVer, toVer, out accessToken, out showHudNotification, ReadDataOption.Read);

			fetcherObjContext.GetLogger().Info("Finished BeginReadData");
			fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });

			return modelMap;
		}

		/// <summary>
		/// Closes a read session and does nothing when the token is null. It uses the given proxy,
		/// or builds a buffered one and disposes it. Each call gets a new session token with a
		/// fresh operation guid. Errors are logged and never thrown, so callers may call it from
		/// finally blocks.
		/// </summary>
		private void EndReadData(string projectGuid, ModelIdentity modelIdentity, ModelDataAccessToken accessToken, IClientProxy<IModelService> clientProxy = null)
		{
			if (accessToken != null)
			{
				try
				{
					//Ask Client serive to stop the HUD notification
					ServiceModelSessionToken sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, projectGuid);
					fetcherObjContext.GetLogger().Info("Calling EndReadData");
					fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });

					if (clientProxy == null)
					{
						using (clientProxy = PacUtils.BuildBufferedClientProxy())
						{
							clientProxy.Proxy.EndReadData(sessionToken, accessToken, System.Guid.Empty);
						}
					}
					else
					{
						clientProxy.Proxy.EndReadData(sessionToken, accessToken, System.Guid.Empty);
					}

					fetcherObjContext.GetLogger().Info("Finished EndReadData");
					fetcherObjContext.GetLogger().Info(new Dictionary<string, object>() { { "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID }, { "OperationGuid", sessionToken.OperationGUID } });
				}
				catch (Exception e)
				{
					fetcherObjContext.GetLogger().Error(e);
				}
			}
		}

		/// <summary>
		/// Opens a read of the versions the cache lacks. When a model-missing fault is caught, the
		/// cache is dumped and the empty map is returned with a null token. A rollback fault
		/// returns null, a quota error uses the streamed retry, and any other error is logged and
		/// returns the empty map.
		/// </summary>
		private ModelDataResourceMap BeginReadDataSafely(ICacheModelManager modelCacheManager, ModelIdentity modelIdentity, CacheModelMetadata cacheMetadata, out ModelDataAccessToken accessToken)
		{
			// Download resources asked by client
			int localVersion;
			EpisodeGuid latestEpisodeGuid;
			ModelVersion beginModelVer;
			ModelVersion endModelVer;
			ModelDataResourceMap resourceMap;

			using (var clientProxy = PacUtils.BuildBufferedClientProxy())
			{
				var operationGuid = Guid.NewGuid().ToString();
				var sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, operationGuid, null, null, cacheMetadata.ProjectGuid);

				resourceMap = new ModelDataResourceMap();

				//At the first time PAC pulls down from the server, the modelVer version is -1;
				//otherwise the modelVer is set to the version of the PAC cache.
				beginModelVer = pacFirstModelVer;
				// Resumes from the cache's latest version and episode, so the server returns only
				// newer versions.
				if (modelCacheManager.LatestVersion != null)
				{
					localVersion = modelCacheManager.LatestVersion.Version.Version;
					latestEpisodeGuid = modelCacheManager.LatestVersion.HistoryCheckInfo.LatestEpisodeGuid;
					beginModelVer = new ModelVersion(new VersionNumber(localVersion), new ModelHistoryCheckInfo(latestEpisodeGuid, sPreIntroductionClientModelId));
				}

				// The end version is the start plus RevisionFetchLimit. For example, cached
				// version 12 with a limit of 5 asks up to 17, and an empty cache (start -1) asks
				// up to 4.
				endModelVer = new ModelVersion(new VersionNumber(beginModelVer.Version.Version + PacCacheManager.Instance.RevisionFetchLimit), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, sPreIntroductionClientModelId));
				accessToken = null;
				try
				{
					resourceMap = BeginReadData(clientProxy, beginModelVer, endModelVer, sessionToken, out accessToken);
				}
				catch (FaultException<ModelMissingFault>)
				{
					fetcherObjContext.GetLogger().Info("Model " + cacheMetadata.ModelGuid + " was deleted! Start cleaning up PAC cache of this model.");
					this.DumpCacheModel(cacheMetadata, false);
				}
				catch (FaultException<ModelIncompatibleRollbackFault>)
				{
					//If a user has made changes to a newer version of a model on server, 
					//and that version was rolled back, 
					//then any new client will see a rollback event in one of the latest episodes; 
					//so even though PAC’s model version history includes the new user’s changes, they were never committed to HEAD.
					//Also, the new user’s changes were never visible to the other users who were working on an older version.
					//To fix it, PAC will delete all of the versions in its cache that were created by the new user.
					fetcherObjContext.GetLogger().Info("Model " + cacheMetadata.ModelGuid + " was rolled back! Start cleaning up PAC cache of the rolled-back versions.");

					resourceMap = handleModelRollback(modelIdentity, cacheMetadata, out accessToken);
				}
				catch (QuotaExceededException)
				{
					fetcherObjContext.GetLogger().Info("QuotaExceededException happened when calling BeginReadData API to download resources from version " + beginModelVer + " to " + endModelVer);
					resourceMap = handleQuotaExceeded(cacheMetadata.ProjectGuid, modelIdentity, beginModelVer, endModelVer, out accessToken);
				}
				catch (Exception e)
				{
					fetcherObjContext.GetLogger().Error(e);
				}

				return resourceMap;
			}
		}

		/// <summary>
		/// Downloads every resource of one version and reports whether all of them arrived.
		/// Resources whose central file already exists count as fetched without a download; the
		/// others are queued and run at most two at a time. With a null token or a null or empty
		/// list nothing runs and the result is true.
		/// </summary>
		internal bool ReadDataSafelyForOneVersion(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList,
																CacheModelMetadata cacheMetadata, ModelIdentity modelIdentity,
																ModelDataAccessToken accessToken, EpisodeGuid episodeGuid)
		{
			var success = true;
			if (accessToken != null && resourceList != null && resourceList.Count > 0)
			{
				var taskList = new List<Action>();
				Dictionary<ModelDataResourceInfo, PacStatusCode> resourcesFetched = new Dictionary<ModelDataResourceInfo, PacStatusCode>();

				foreach (var kvp in resourceList)
				{
					try
					{
						var resourceInfo = kvp.Key;
						string resourceFileName = resourceInfo.ResourceFileName;
						var locationsThatNeedFile = cacheMetadata.GetCacheModelResourceLocations(resourceFileName);

						var operationGuid = Guid.NewGuid().ToString();
						var sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, operationGuid, null, null, cacheMetadata.ProjectGuid);

						// Seeding OK means a resource whose task never ran or never set a status
						// fails the final FETCH_SUCCESS check.
						resourcesFetched.Add(resourceInfo, PacStatusCode.OK);

						var firstLocation = locationsThatNeedFile[0];

						var parentDirInfo = new DirectoryInfo(firstLocation);
						var centralCachePath = parentDirInfo.Parent.FullName;
						// Built the same way as in Fetch, so this existence check looks at the
						// exact file a download would produce.
						var centralFile = System.IO.Path.Combine(centralCachePath, episodeGuid.GUIDValue.GUID.ToString(), parentDirInfo.Name);

						// check to see if a copy already exists in the server cache; no need to fetch again
						if (!System.IO.File.Exists(centralFile))
						{
							// The lambda captures this iteration's variables; each task writes
							// only its own resource's entry.
							taskList.Add(() => resourcesFetched[resourceInfo] =
									Fetch(locationsThatNeedFile, sessionToken, accessToken, resourceInfo, episodeGuid, fetcherObjContext.CreateChildContext()));
						}
						else
						{
							resourcesFetched[resourceInfo] = PacStatusCode.FETCH_SUCCESS;
							fetcherObjContext.GetLogger().InfoFormat("Resource {0} already exists. Skip download.", centralFile);
						}
					}
					catch (Exception e)
					{
						fetcherObjContext.GetLogger().Error(e);
						success = false;
						break;
					}
				}

				try
				{
					// Blocks until every queued task has finished; Fetch reports most errors as
					// status codes instead of throwing.
					Parallel.Invoke(new ParallelOptions() { MaxDegreeOfParallelism = numberOfParallelTasks }, taskList.ToArray());
				}
				catch (Exception e)
				{
					fetcherObjContext.GetLogger().Error(e);
					success = false;
				}

				// A version counts only if every resource in the list ended with FETCH_SUCCESS;
				// the first other status fails it.
				if (success)
				{
					foreach (KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata> kvp in resourceList)
					{
						if (resourcesFetched[kvp.Key] != PacStatusCode.FETCH_SUCCESS)
						{
							success = false;
							break;
						}
					}
				}
			}

			return success;
		}
	}
}
