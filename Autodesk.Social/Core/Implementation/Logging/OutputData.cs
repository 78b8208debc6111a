/*
 * Pair of strings, value text and type text, describing one logged object.
 */
namespace Autodesk.Social.Core.Implementation.Logging
{
    public struct OutputData
    {
        public string OutputValue { get; set; }
        public string OutputType { get; set; }
    }
}
