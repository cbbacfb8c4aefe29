// Stand-in for Aspose.Email's IMAP client: connects and logs in on the first operation, then hands each
// folder and upload call on to MailKit. Folder names use "/" as the hierarchy delimiter.
using System;
using MailKit;
using MailKit.Security;
using StandIns;
using MailKitImapClient = MailKit.Net.Imap.ImapClient;

namespace Aspose.Email.Clients
{
    public enum SecurityOptions
    {
        // TLS when the port or the server offers it (MailKit's Auto).
        Auto,
    }
}

namespace Aspose.Email.Clients.Imap
{
    public class ImapClient : IDisposable
    {
        private readonly MailKitImapClient client = new MailKitImapClient();
        private readonly string host;
        private readonly int port;
        private readonly string username;
        private readonly string password;

        public ImapClient(string host, int port, string username, string password)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
        }

        // Milliseconds per operation.
        public int Timeout
        {
            get => client.Timeout;
            set => client.Timeout = value;
        }

        public SecurityOptions SecurityOptions { get; set; } = SecurityOptions.Auto;

        public bool ExistFolder(string folderName)
        {
            return ImapFolders.Find(Session(), folderName) != null;
        }

        public void CreateFolder(string folderName)
        {
            if (!ImapFolders.Create(Session(), folderName))
                throw new InvalidOperationException($"The folder \"{folderName}\" already exists.");
        }

        public void DeleteFolder(string folderName)
        {
            ImapFolders.Get(Session(), folderName).Delete();
        }

        public void SelectFolder(string folderName)
        {
            ImapFolders.Get(Session(), folderName).Open(FolderAccess.ReadWrite);
        }

        // Returns the new message's UID as text (empty when the server does not report it).
        public string AppendMessage(string folderName, MailMessage message)
        {
            IMailFolder folder = ImapFolders.Get(Session(), folderName);
            UniqueId? uid = folder.Append(new AppendRequest(message.ToMimeMessage(), MessageFlags.None));
            return uid.HasValue ? uid.Value.Id.ToString() : string.Empty;
        }

        public void Dispose()
        {
            try
            {
                if (client.IsConnected)
                    client.Disconnect(true);
            }
            finally
            {
                client.Dispose();
            }
        }

        // The connected, logged-in MailKit client; a refused login throws from here.
        private MailKitImapClient Session()
        {
            if (!client.IsConnected)
                client.Connect(host, port, SecureSocketOptions.Auto);
            if (!client.IsAuthenticated)
                client.Authenticate(username, password);
            return client;
        }
    }
}
