namespace Autodesk.Dorvanex.Diagnostics
{
    using System;

    using System.Collections.Generic;

    /// <summary>
    /// Represents the base facet ("primary" in DORVANEX terms). Centralizes names of fields found in the facet.
    /// </summary>
    public static class BaseFacet
    {
        /// <summary>
        /// Captures the API category (format text output)
        /// </summary>
        public const string ApiCategory = "api_category";
        
        /// <summary>
        /// Captures the validation level (e.g., primary, secondary, tertiary).
        /// </summary>
        public const string ApiLevel = "api_level";

        /// <summary>
        /// Captures the API method (format text output)
        /// </summary>
        public const string ApiMethod = "api_method";

        /// <summary>
        /// Captures the scope of the event, including responsibility, availability, and classification for retention policies.
        /// </summary>
        public const string ApiScope = "api_scope";

        /// <summary>
        /// Captures the source in context of respect to the user.
        /// </summary>
        public const string ConsumerSource = "consumer_src";

        /// <summary>
        /// Captures a delimited string of the call path across the services that logged the event.
        /// </summary>
        public const string ContextCall = "context_call";

        /// <summary>
        /// Captures what has initiated a transaction in the context of who is invoking the service.
        /// </summary>
        public const string ContextIdentity = "context_identity";

        /// <summary>
        /// Captures a collection of work items that the user wants to execute.
        /// </summary>
        public const string ContextJob = "context_job";

        /// <summary>
        /// Captures the user's present segment of time during which communication between a user's device and <see cref="Autodesk.Dorvanex.ApplicationServices">application service</see> are conducted.
        /// </summary>
        public const string ContextSession = "context_session";

        /// <summary>
        /// Captures the collection of all asset and workflow information relevant to a user.
        /// </summary>
        public const string ContextTenant = "context_tenant";

        /// <summary>
        /// Captures user specific property for logging the user name.
        /// </summary>
        public const string ContextUser = "context_user";

        /// <summary>
        /// Captures the runtime (in milliseconds) of the execution/task for logging.
        /// </summary>
        public const string Duration = "duration";

        /// <summary>
        /// Captures the optional included facets.
        /// </summary>
        /// <seealso href="#T:Facets.ErrorFacet">error</seealso>
        public const string FacetsIncluded = "facets_included";

        /// <summary>
        /// Not applicable value. Used as filler to indicate optional/empty fields
        /// for DORVANEX 8.0 facets.
        /// </summary>
        public const string NotApplicable = "N.A";

        /// <summary>
        /// Supports identifying the source server.
        /// </summary>
        public const string OriginServer = "origin_server";

        /// <summary>
        /// Captures the service name (e.g., EC2 instance ID) for support issues.
        /// </summary>
        public const string SourceService = "source_service";

        /// <summary>
        /// Captures the epoch time when a given operation started.
        /// </summary>
        public const string StartTime = "start_time";

        /// <summary>
        /// Captures the status metric for a component activity.
        /// </summary>
        public const string Status = "status";

        /// <summary>
        /// Captures the version of the source/emitting service.
        /// </summary>
        public const string Version = "version";

        /// <summary>
        /// Callers can check an item against this list with LogItem.ContainsFields. A fresh item
        /// holds only four of these twelve keys.
        /// </summary>
        private static readonly string[] _requiredFields;

        static BaseFacet()
        {
            _requiredFields = new string[] {
                ApiCategory, ApiLevel, ApiScope, ConsumerSource, ContextCall, ContextIdentity, Duration, OriginServer,
                SourceService, StartTime, Status, Version
            };
        }

        /// <summary>
        /// This exposes the array through IEnumerable; a caller that casts it back to an array can
        /// change the shared contents.
        /// </summary>
        public static IEnumerable<string> RequiredFields
        {
            get { return _requiredFields; }
        }
    }
}
