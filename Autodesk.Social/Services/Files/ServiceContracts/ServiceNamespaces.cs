/*
 * XML namespace shared by the file service's data and service contracts.
 */
namespace Autodesk.Social.Services.Files.ServiceContracts
{
    public static partial class ServiceNamespaces
    {
        public const string FilesService = "http://services.example/files/2009/01";
    }
}
