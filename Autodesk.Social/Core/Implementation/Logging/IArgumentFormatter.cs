/*
 * Contract for turning logged method arguments into log text or per-object output data.
 */
namespace Autodesk.Social.Core.Implementation.Logging
{
    public partial interface IArgumentFormatter
    {
        string GetArgumentLogOutput(object[] arguments);
        OutputData GetOutputDataForObject(object argument);
    }
}
