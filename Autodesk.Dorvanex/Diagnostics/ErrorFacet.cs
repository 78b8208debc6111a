namespace Autodesk.Dorvanex.Diagnostics
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the error facet. Centralizes names of fields found in the facet.
    /// </summary>
    public static class ErrorFacet
    {
        /// <summary>
        /// Captures the name of facet (use <see cref="BaseFacet.NotApplicable" /> to indicate an empty facet).
        /// </summary>
        public const string FacetName = "error";

        /// <summary>
        /// Captures the error code.
        /// </summary>
        public const string Code = "error_code";

        /// <summary>
        /// Captures a user-friendly description of the error.
        /// </summary>
        public const string Description = "error_description";

        /// <summary>
        /// Captures the traceback (diagnostics/debugging information) when the error occured.
        /// </summary>
        public const string Traceback = "error_traceback";

        /// <summary>
        /// Captures the exception message or string value assigned to error property if relevant/available.
        /// </summary>
        public const string Context = "error_context";

        /// <summary>
        /// Only description and traceback are listed; both are set by the Error extension methods.
        /// </summary>
        private static readonly string[] _requiredFields;

        static ErrorFacet()
        {
            _requiredFields = new string[] { Description, Traceback };
        }

        public static IEnumerable<string> RequiredFields
        {
            get { return _requiredFields; }
        }
    }
}
