/*
 * Hook for saving a document while an object is created.
 */
namespace Autodesk.Social.DocumentDatabase.RepositoryImplementation
{
    public partial interface ISaveDocumentDuringObjectCreation
    {
        void SaveDocument(IDocument doc);
    }
}
