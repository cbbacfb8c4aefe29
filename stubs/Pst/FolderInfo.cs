// Stand-in for Aspose.Email's PST FolderInfo: a folder of the PersonalStorage stand-in. Each
// AddSubFolder and AddMessage appends its record to the PST file at once (see PersonalStorage.cs);
// messages go in as MIME through the Aspose.Email stand-in's MimeKit conversion.
namespace Aspose.Email.Storage.Pst
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class FolderInfo
    {
        private readonly PersonalStorage storage;
        private readonly FolderInfo parent;

        internal FolderInfo(PersonalStorage storage, FolderInfo parent, string displayName)
        {
            this.storage = storage;
            this.parent = parent;
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        internal List<FolderInfo> SubFolders { get; } = new List<FolderInfo>();

        // The folder's path in the PST file: "/" for the root, then each name escaped.
        internal string Path
        {
            get
            {
                if (parent == null)
                {
                    return "/";
                }

                string parentPath = parent.parent == null ? string.Empty : parent.Path;
                return parentPath + "/" + Uri.EscapeDataString(DisplayName);
            }
        }

        // Returns the subfolder with this name, recording a new one when there is none yet.
        public FolderInfo AddSubFolder(string name)
        {
            FolderInfo folder = FindSubFolder(name);
            if (folder == null)
            {
                folder = new FolderInfo(storage, this, name);
                storage.AppendRecord("folder", folder, null);
                SubFolders.Add(folder);
            }

            return folder;
        }

        public IList<FolderInfo> GetSubFolders()
        {
            return SubFolders.ToList();
        }

        // Appends the message to the PST file and returns its id.
        public string AddMessage(Aspose.Email.Mapi.MapiMessage message)
        {
            MimeKit.MimeMessage mime = message.ToMailMessage(new Aspose.Email.Mapi.MailConversionOptions()).ToMimeMessage();
            return storage.AppendRecord("message", this, mime);
        }

        // The folder's messages, read back from the PST file in the order they were added.
        public IList<Aspose.Email.MailMessage> GetContents()
        {
            return storage.ReadMessages(Path).Select(Aspose.Email.MailMessage.FromMimeMessage).ToList();
        }

        internal FolderInfo FindSubFolder(string name)
        {
            return SubFolders.FirstOrDefault(folder => string.Equals(folder.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
