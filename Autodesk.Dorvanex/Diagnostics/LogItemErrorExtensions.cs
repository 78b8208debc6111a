namespace Autodesk.Dorvanex.Diagnostics
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Provides extensions to facilitate working with <see cref="LogItem"/> and error facets.
    /// </summary>
    public static class LogItemErrorExtensions
    {
        /// <summary>
        /// Populates the error description and sets the log item traceback
        /// </summary>
        /// <param name="item">The log item on which to set the values</param>
        /// <param name="description">The value to set with the error description</param>
        /// <param name="callingMethod">Provided by the compiler. Do not specify.</param>
        /// <param name="callingFilePath">Provided by the compiler. Do not specify.</param>
        /// <param name="callingLineNumber">Provided by the compiler. Do not specify.</param>
        public static void Error(this LogItem item, string description,
            [CallerMemberName]string callingMethod = null, [CallerFilePath]string callingFilePath = null, [CallerLineNumber]int callingLineNumber = 0)
        {
            // The facet is marked first, so the item lists "error" even if a later step throws.
            item.AddIncludedFacet("error");
            item.SetErrorDescription(description);
            // This writes the traceback key directly, so the traceback is replaced on every Error
            // call. The description is replaced too, because of the default overwrite.
            item.Properties["error_traceback"] = FormatString(callingMethod, callingFilePath, callingLineNumber);
        }

         /// <summary>
        /// Populates the error description and sets the log item traceback
        /// </summary>
        /// <param name="item">The log item on which to set the values</param>
        /// <param name="ex">The value to use as the description's exception</param>
        /// <param name="callingMethod">Provided by the compiler. Do not specify.</param>
        /// <param name="callingFilePath">Provided by the compiler. Do not specify.</param>
        /// <param name="callingLineNumber">Provided by the compiler. Do not specify.</param>
        public static void Error(this LogItem item, System.Exception ex,
            [CallerMemberName]string callingMethod = null, [CallerFilePath]string callingFilePath = null, [CallerLineNumber]int callingLineNumber = 0)
        {
            // Only the innermost exception is described, so the messages of wrapping exceptions
            // are not included. A null ex throws NullReferenceException here.
            item.Error(ExceptionRenderer.DescribeException(ex.GetBaseException()), callingMethod, callingFilePath, callingLineNumber);
        }

        /// <summary>
        /// Sets an un-formatted value to the error context field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetErrorContext(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(ErrorFacet.Context, value, overwrite);
        }

        /// <summary>
        /// Sets the error code field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetErrorCode(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(ErrorFacet.Code, value, overwrite);
        }

        /// <summary>
        /// Sets an un-formatted value to the error description field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="value">The value to set</param>
        /// <param name="overwrite">Value indicating whether to overwrite if exists</param>
        public static void SetErrorDescription(this LogItem item, string value, bool overwrite = true)
        {
            item.SetProperty(ErrorFacet.Description, value, overwrite);
        }

        /// <summary>
        /// Sets the error traceback field
        /// </summary>
        /// <param name="item">The log item</param>
        /// <param name="callingMethod">Provided by the compiler. Do not specify.</param>
        /// <param name="callingFilePath">Provided by the compiler. Do not specify.</param>
        /// <param name="callingLineNumber">Provided by the compiler. Do not specify.</param>
        public static void SetErrorTraceback(this LogItem item,
            [CallerMemberName]string callingMethod = null, [CallerFilePath]string callingFilePath = null, [CallerLineNumber]int callingLineNumber = 0)
        {
            // Overwrite is always true, so the last call site wins.
            item.SetProperty(ErrorFacet.Traceback, FormatString(callingMethod, callingFilePath, callingLineNumber), overwrite: true);
        }

        private static string FormatString(string callingMethod, string callingFilePath, int callingLineNumber)
        {
            // The order is method, line, then path. For example, Run at line 42 in a.cs gives
            // "Run,42,a.cs".
            return string.Format("{0},{1},{2}", callingMethod, callingLineNumber, callingFilePath);
        }
    }
}
