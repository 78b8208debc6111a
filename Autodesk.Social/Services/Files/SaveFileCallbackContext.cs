/*
 * Pairs a file being saved with the callback URL to notify, and orders such contexts by the file's
 * Id.
 */
using System;

namespace Autodesk.Social.Services.Files
{
    public class SaveFileCallbackContext : IComparable
    {
        internal SaveFileCallbackContext(Repository.File fileBeingSaved, string callbackUrl)
        {
            FileBeingSaved = fileBeingSaved;
            CallbackUrl = callbackUrl;
        }

        internal Repository.File FileBeingSaved { get; private set; }

        internal string CallbackUrl { get; private set; }

        /// <summary>
        /// Uses culture-sensitive string.Compare on the ids; a null or non-context argument returns
        /// -1, placing this instance first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var otherContext = obj as SaveFileCallbackContext;
            if (otherContext == null)
            {
                return -1;
            }
            return string.Compare(FileBeingSaved.Id, otherContext.FileBeingSaved.Id);
        }
    }
}
