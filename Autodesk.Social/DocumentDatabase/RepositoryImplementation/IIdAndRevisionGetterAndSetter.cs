/*
 * Lets an object hold the id and revision given when its document is created.
 */
namespace Autodesk.Social.DocumentDatabase.RepositoryImplementation
{
    public partial interface IIdAndRevisionGetterAndSetter
    {
        void SetIdFromDocumentCreation(string id, string revision);
        string Id { get; }
        string Revision { get; }
    }
}
