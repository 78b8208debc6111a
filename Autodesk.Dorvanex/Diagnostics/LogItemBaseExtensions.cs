namespace Autodesk.Dorvanex.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extension methods for the <see href="LogItem" /> class providing a fluent interface for 
    /// the "base" or "primary" facet
    /// </summary>
    public static class LogItemBaseExtensions
    {
        #region Public Methods
        /// <summary>
        /// Appends the value to the context_call field with a space separator
        /// </summary>
        /// <param name="item">The <see href="LogItem" /></param>
        /// <param name="value">The value to append</param>
        public static void AddContextCall(this LogItem item, string value)
        {
            // Blank values are rejected, so the call path never gains empty segments.
            Guard.IsNullOrWhiteSpace(value, "context call");

            string existingContext = item.GetProperty<string>(BaseFacet.ContextCall);
            if (!string.IsNullOrWhiteSpace(existingContext))
            {
                // Segments are space-separated. For example, "svcA" followed by
                // AddContextCall("svcB") gives "svcA svcB".
                existingContext += string.Format(" {0}", value);
            }
            else
            {
                existingContext = value;
            }

            // This writes directly and bypasses SetProperty's overwrite rule, so the append always
            // takes effect.
            item.Properties[BaseFacet.ContextCall] = existingContext;
        }

        /// <summary>
        /// Adds a facet for the base/primary schema version
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="facetName">The additional facet name to add</param>
        public static void AddIncludedFacet(this LogItem item, string facetName)
        {
            Guard.IsNullOrWhiteSpace(facetName, "facet name");

            var existingFacets = new List<string>();
            var existingIncludedString = item.GetProperty<string>(BaseFacet.FacetsIncluded);
            // A GetProperty call on a missing key returns null, so the list starts empty. An "N.A"
            // value from an earlier null set is split and kept as a facet entry.
            if (existingIncludedString != null)
            {
                existingFacets.AddRange(existingIncludedString.Split(new char[] { ',' }));
            }

            // Adding the same facet twice keeps a single entry. For example, "error" added to
            // "error" stays "error".
            if (!existingFacets.Contains(facetName))
            {
                existingFacets.Add(facetName);
            }

            // Overwrite is forced, because the joined list already contains the earlier facets.
            item.SetIncludedFacets(existingFacets, overwrite: true);
        }

        /// <summary>
        /// Sets the API category field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetApiCategory(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ApiCategory, value, overwrite);
        }

        /// <summary>
        /// Sets the API level on the log item.
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetApiLevel(this LogItem item, ApiLevel value, bool overwrite = true)
        {
            // The enum name is lower-cased. For example, ApiLevel.Primary is stored as "primary".
            item.SetProperty(BaseFacet.ApiLevel, value.ToString().ToLowerInvariant(), overwrite);
        }

        /// <summary>
        /// Sets the API method field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetApiMethod(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ApiMethod, value, overwrite);
        }

        /// <summary>
        /// Sets the API scope on the log item.
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetApiScope(this LogItem item, ApiScope value, bool overwrite = true)
        {
            // The enum name is stored unchanged, unlike the API level, which is lower-cased.
            item.SetProperty(BaseFacet.ApiScope, value.ToString(), overwrite);
        }

        /// <summary>
        /// Sets the consumer source field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetConsumerSource(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ConsumerSource, value, overwrite);
        }

        /// <summary>
        /// Sets the context call field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetContextCall(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ContextCall, value, overwrite);
        }

        /// <summary>
        /// Sets the context identity field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetContextIdentity(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ContextIdentity, value, overwrite);
        }

        /// <summary>
        /// Sets the context job field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetContextJob(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ContextJob, value, overwrite);
        }

        /// <summary>
        /// Sets the context session field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetContextSession(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ContextSession, value, overwrite);
        }
        
        /// <summary>
        /// Sets the context tenant field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetContextTenant(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ContextTenant, value, overwrite);
        }

        /// <summary>
        /// Sets the context user field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetContextUser(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.ContextUser, value, overwrite);
        }

        /// <summary>
        /// Sets the duration field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetDuration(this LogItem item, long value, bool overwrite = true)
        {
            // Only negative durations throw ArgumentOutOfRangeException; zero is accepted.
            Guard.NegativeValue(value, "duration");

            item.SetProperty(BaseFacet.Duration, value, overwrite);
        }
        
        /// <summary>
        /// Sets the included facets on the log item.
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetIncludedFacets(this LogItem item, IEnumerable<string> value, bool overwrite = true)
        {
            Guard.IsNull(value, "included facets");

            // An empty sequence joins to an empty string, which is not the "N.A" placeholder, so a
            // later non-overwriting set will not replace it.
            item.SetProperty(BaseFacet.FacetsIncluded, string.Join(",", value), overwrite);
        }

        /// <summary>
        /// Sets the origin server field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetOriginServer(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.OriginServer, value, overwrite);
        }

        /// <summary>
        /// Sets the source service field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetSourceService(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.SourceService, value, overwrite);
        }

        /// <summary>
        /// Sets the start time field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetStartTime(this LogItem item, DateTime value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.StartTime, value, overwrite);
        }

        /// <summary>
        /// Sets the status field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetStatus(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(BaseFacet.Status, value, overwrite);
        }

        /// <summary>
        /// Sets the version field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetVersion(this LogItem item, Version value, bool overwrite = true)
        {
            Guard.IsNull(value, "version");

            item.SetProperty(BaseFacet.Version, string.Format("{0}.{1}.{2}", value.Major, value.Minor, value.Build), overwrite);
        }
        #endregion
    }
}
