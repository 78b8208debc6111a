using System;
using System.IO;
using System.ServiceModel;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// An enumerator for the activities.
    /// </summary>
    public enum Activity
    {
        /// <summary>
        /// Member names form the wire format. SendActivity parses the incoming string with a
        /// case-sensitive Enum.Parse, so renaming a member breaks callers that send the old name.
        /// </summary>
        Touch,
        OpenModel,
        CloseModel,
        BeginSync,
        EndSync,
        /// <summary>
        /// This activity is raised inside GetStream itself, with the context
        /// "model:episode:stream", rather than arriving through SendActivity.
        /// </summary>
        RequestStream
    }

    /// <summary>
    /// Provides the contract definition for the service to be hosted over named pipe protocol.
    /// </summary>
    [ServiceContract]
    public interface IPacService
    {
        /// <summary>
        /// Sends an activity status to be handled by the Pac service.
        /// </summary>
        /// <param name="activity">An enum of Activity</param>
        /// <param name="context"> The optional information as additional context</param>
        [OperationContract(IsOneWay = true)]
        void SendActivity(string activity, string context);

        /// <summary>
        /// Gets the requested stream. If the stream is in the cache, stream is returned from the cache. Otherwise, the stream is
        /// fetched then returned.
        /// </summary>
        /// <param name="project">The model guid</param>
        /// <param name="model">The episode guid</param>
        /// <param name="stream">The stream name</param>
        /// <returns>When the stream is in the cache or has been downloaded, return the stream. Otherwise, return an empty stream.</returns>
        [OperationContract]
        Stream GetStream(string project, string model, string stream);
    }

    /// <summary>
    /// An implementation of the Pac service.
    /// </summary>
    public class PacService : IPacService
    {
        /// <summary>
        /// Each service instance gets its own child context, and the logger is fetched from it on
        /// every call.
        /// </summary>
        private IExecutionContext executionContext = Context.CreateChildContext();

        /// <summary>
        /// Implement the IPacService.SendActivity
        /// </summary>
        public void SendActivity(string activity, string context)
        {
            // Both values must be non-blank, or the notice is dropped without any log entry.
            if (!string.IsNullOrWhiteSpace(activity) && !string.IsNullOrWhiteSpace(context))
            {
                try
                {
                    // Parsing is case-sensitive, so "openmodel" throws instead of matching
                    // OpenModel. The exception is caught below and only logged.
                    Activity activityEnum = (Activity)Enum.Parse(typeof(Activity), activity);
                    SendActivityStatus(activityEnum, context, string.Format("Received activity: {0}, context: {1}", activity, context));
                }
                catch (Exception e)
                {
                    // The operation is one-way, so the caller gets no reply. A bad activity name
                    // is reported only as this warning.
                    executionContext.GetLogger().Warn("Unable to send activity.", e);
                }
            }
        }

        /// <summary>
        /// Implement the IPacService.GetStream
        /// </summary>
        public Stream GetStream(string model, string episode, string stream)
        {
            if (!string.IsNullOrWhiteSpace(model) && !string.IsNullOrWhiteSpace(episode) && !string.IsNullOrWhiteSpace(stream))
            {
                Stream fileStream = null;

                // For example, model "m1", episode "e2" and stream "s" give "m1:e2:s". This string
                // is only the activity context and log text; the cache key comes from
                // CreateCachePathKey.
                string streamName = model + ":" + episode + ":" + stream;
                SendActivityStatus(Activity.RequestStream, streamName, string.Format("Received stream request: {0}", streamName));
                // Per ICacheManager, Get returns null when the key is not in the cache.
                fileStream = PacCacheManager.Instance.Get(PacCacheManager.Instance.CreateCachePathKey(model, episode, stream));

                if (fileStream != null)
                {
                    return fileStream;
                }
            }
            // A miss or blank arguments give the caller an empty stream (a null reply breaks the call under Mono).
            return new MemoryStream();
        }

        /// <summary>
        /// Logs the message and sends the activity status.
        /// </summary>
        private void SendActivityStatus(Activity activity, string activityContext, string message)
        {
            // Logging and notification failures are swallowed, so a stream request still reaches
            // the cache lookup after a failed notification.
            try
            {
                executionContext.GetLogger().Debug(message);
                ActivityManager.Instance.ActivityStatus(new ActivityInfo(activity, activityContext));
            }
            catch (Exception e)
            {
                executionContext.GetLogger().Warn(e);
            }
        }
    }
}
