/*
 * Creates one folder for each OperationType member under the given library root.
 * Directory.CreateDirectory leaves folders that already exist as they are, so a repeat call
 * changes nothing for them.
 */
using System;
using System.IO;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;

namespace VALNEVIK.Huxley.Library.Utilities
{
    /// <summary>
    /// Makes the library's operation folders.
    /// </summary>
    public class FolderSetCreator : IFolderSetCreator
    {
        public void CreateFolderSet(string libraryRoot)
        {
            foreach (var operationFolder in Enum.GetNames(typeof(OperationType)))
            {
                Directory.CreateDirectory(Path.Combine(libraryRoot, operationFolder));
            }
        }
    }
}
