namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// One activity reported to the accelerator, with its context string (for example
    /// "model:episode:stream" for RequestStream).
    /// </summary>
    public class ActivityInfo
    {
        public ActivityInfo(Activity activity, string context)
        {
            Activity = activity;
            Context = context;
        }

        public Activity Activity { get; private set; }

        public string Context { get; private set; }

        /// <summary>
        /// The context's colon-separated fields.
        /// </summary>
        public string[] ContextFields
        {
            get { return (Context ?? string.Empty).Split(':'); }
        }

        public override string ToString()
        {
            return Activity + ": " + Context;
        }
    }
}
