namespace Autodesk.Dorvanex.Diagnostics
{
    public enum ApiLevel
    {
        Primary,
        Internal,
        Status,
    }

    public enum ApiScope
    {
        /// <summary>
        /// Scope markers for API logging; the single-letter names are used as they stand.
        /// </summary>
        F, //APIs that act on/with Forge
        B, //APIs that act on/with BCGs
        E, //APIs that act on/with Endpoints
    }
}
