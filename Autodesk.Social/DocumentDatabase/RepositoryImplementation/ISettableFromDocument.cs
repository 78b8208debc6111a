namespace Autodesk.Social.DocumentDatabase.RepositoryImplementation
{
    // public to aid testing
    public partial interface ISettableFromDocument
    {
        /// <summary>
        /// Fills the implementing object's state from a stored document.
        /// </summary>
        void InitFromDocument(IDocument doc);
    }
}
