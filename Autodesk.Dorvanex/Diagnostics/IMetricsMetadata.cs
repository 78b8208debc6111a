/*
 * Declares metadata exposing a single readable and writable metric Name.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public interface IMetricsMetadata
    {
        string Name { get; set; }
    }
}
