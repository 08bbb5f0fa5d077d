using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR.Exchange
{
    public class CExchangeFolder
    {
        private Folder m_folder;

        public CExchangeFolder(
            Folder folder)
        {
            m_folder = folder;
        }

        public Folder EwsObject
        {
            get
            {
                return m_folder;
            }
        }

        /// <summary>
        /// Every access queries the server again, shallow, in pages of 10. Nothing is cached. For
        /// example, 23 subfolders take three FindFolders calls at offsets 0, 10 and 20.
        /// </summary>
        public IEnumerable<CExchangeFolder> Children
        {
            get
            {
                List<CExchangeFolder> children = new List<CExchangeFolder>();

                int iOffset = 0;

                FolderView folderView = new FolderView(10, iOffset);
                folderView.Traversal = FolderTraversal.Shallow;

                FindFoldersResults findFolderResults = m_folder.FindFolders(folderView);
                while (findFolderResults != null)
                {
                    foreach (var folder in findFolderResults.Folders)
                    {
                        children.Add(new CExchangeFolder(folder));
                    }

                    if (findFolderResults.MoreAvailable)
                    {
                        // The next page starts at the offset the server reports.
                        folderView.Offset = findFolderResults.NextPageOffset.Value;
                        findFolderResults = m_folder.FindFolders(folderView);
                    }
                    else
                    {
                        findFolderResults = null;
                    }
                }
                // Returns an empty list when there are no subfolders.
                return children;
            }
        }

    }
}
