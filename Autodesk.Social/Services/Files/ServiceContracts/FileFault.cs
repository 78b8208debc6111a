using System.Runtime.Serialization;

namespace Autodesk.Social.Services.Files.ServiceContracts
{
    [DataContract(Namespace = ServiceNamespaces.FilesService)]
    public partial class FileFault
    {
    }
}
