// Stand-in for Aspose.Email's EWS client (IEWSClient, EWSClient.GetEWSClient) for Office 365 /
// Exchange. No server can be had, so the mailbox is a local folder:
//   <mailboxUri>/<username>/            the mailbox's top folder (MailboxInfo.RootUri); mailboxUri is
//                                       the Office 365 URL setting, a folder path or a file:// URI
//   <folder>/<subfolder>/               a mail folder is a directory; its Uri is the directory's path
//   <folder>/<id>.eml                   an appended message, written by MimeKit; <id> is what
//                                       AppendMessage returns
//   <folder>/readflags.txt              one "<id> read" or "<id> unread" line per message whose read
//                                       flag was set (the last line for an id counts)
// Failures carry the texts the caller tests: an empty user name or password is refused with a
// WebException whose Message holds "(401) Unauthorized", and so is every call on a client after
// Dispose (an ended session, as when a token runs out; the caller then connects again).
namespace Aspose.Email.Clients.Exchange.WebService
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;

    public interface IEWSClient : IDisposable
    {
        ExchangeMailboxInfo MailboxInfo { get; }

        string AppendMessage(string folderUri, Aspose.Email.MailMessage message);

        void SetReadFlag(string messageId, bool isRead);

        bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder);

        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
    }

    public static class EWSClient
    {
        public static IEWSClient GetEWSClient(string mailboxUri, string username, string password, string domain)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                throw LocalEWSClient.Unauthorized();
            }

            string basePath = mailboxUri;
            if (Uri.TryCreate(mailboxUri, UriKind.Absolute, out Uri uri))
            {
                if (!uri.IsFile)
                {
                    throw new WebException("Unable to connect to the remote server " + mailboxUri + ": this stand-in keeps the mailbox in a local folder, so the Office 365 URL must be a folder path.", WebExceptionStatus.ConnectFailure);
                }

                basePath = uri.LocalPath;
            }

            string root = Path.GetFullPath(Path.Combine(basePath, username));
            Directory.CreateDirectory(root);
            return new LocalEWSClient(root);
        }
    }

    internal sealed class LocalEWSClient : IEWSClient
    {
        private const string FlagsFileName = "readflags.txt";

        private readonly string root;
        private bool disposed;

        internal LocalEWSClient(string root)
        {
            this.root = root;
        }

        public ExchangeMailboxInfo MailboxInfo
        {
            get
            {
                CheckSession();
                return new ExchangeMailboxInfo(root);
            }
        }

        internal static WebException Unauthorized()
        {
            return new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
        }

        public string AppendMessage(string folderUri, Aspose.Email.MailMessage message)
        {
            CheckSession();
            string folder = FolderPath(folderUri);
            string id = Guid.NewGuid().ToString("N");
            message.ToMimeMessage().WriteTo(Path.Combine(folder, id + ".eml"));
            return id;
        }

        public void SetReadFlag(string messageId, bool isRead)
        {
            CheckSession();
            string file = null;
            if (!string.IsNullOrEmpty(messageId) && messageId.IndexOfAny(new[] { '*', '?', '/', '\\' }) < 0)
            {
                file = Directory.GetFiles(root, messageId + ".eml", SearchOption.AllDirectories).FirstOrDefault();
            }

            if (file == null)
            {
                throw new InvalidOperationException("The specified object was not found in the store: " + messageId);
            }

            File.AppendAllText(Path.Combine(Path.GetDirectoryName(file), FlagsFileName), messageId + (isRead ? " read" : " unread") + "\n");
        }

        public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder)
        {
            CheckSession();
            string path = Path.Combine(FolderPath(parentFolderUri), folderName);
            folder = Directory.Exists(path) ? new ExchangeFolderInfo(path, folderName) : null;
            return folder != null;
        }

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
        {
            CheckSession();
            string path = Path.Combine(FolderPath(parentFolderUri), folderName);
            if (Directory.Exists(path))
            {
                throw new InvalidOperationException("A folder with the specified name already exists: " + folderName);
            }

            Directory.CreateDirectory(path);
            return new ExchangeFolderInfo(path, folderName);
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void CheckSession()
        {
            if (disposed)
            {
                throw Unauthorized();
            }
        }

        // The directory of a folder Uri, which must be an existing folder of this mailbox.
        private string FolderPath(string folderUri)
        {
            string path = string.IsNullOrEmpty(folderUri) ? string.Empty : Path.GetFullPath(folderUri);
            bool inMailbox = path == root || path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
            if (!inMailbox || !Directory.Exists(path))
            {
                throw new InvalidOperationException("The specified folder could not be found in the store: " + folderUri);
            }

            return path;
        }
    }
}
