/*
 * Has the same parameters as the CryptoStream constructor, so how crypto streams are built can be
 * swapped.
 */
using System.IO;
using System.Security.Cryptography;

namespace Autodesk.Social.Services.Files.Internals
{
    internal delegate CryptoStream CryptoStreamFactory(Stream inputStream, ICryptoTransform transform, CryptoStreamMode mode);
}
