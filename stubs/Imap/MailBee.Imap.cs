// Stand-in for MailBee.NET's IMAP client (MailBee.ImapMail): hands the connection, folders and uploads on to
// MailKit. Folder names use "/" as the hierarchy delimiter.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using StandIns;

namespace MailBee.ImapMail
{
    public class Imap
    {
        private readonly Logger log;
        private readonly ImapClient client;

        public Imap()
        {
            log = new Logger();
            client = new ImapClient(log.Sink);
        }

        // The protocol log; it can be switched on at any time, also after Login.
        public Logger Log => log;

        public bool IsConnected => client.IsConnected;

        // False when the server cannot be reached.
        public bool Connect(string serverName, int port)
        {
            try
            {
                client.Connect(serverName, port, SecureSocketOptions.Auto);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // False when the server refuses the credentials (or the connection is gone).
        public bool Login(string accountName, string password)
        {
            try
            {
                client.Authenticate(accountName, password);
                return true;
            }
            catch (Exception error) when (error is AuthenticationException || error is ServiceNotConnectedException)
            {
                return false;
            }
        }

        public bool Disconnect()
        {
            try
            {
                if (!client.IsConnected)
                    return false;
                client.Disconnect(true);
                return true;
            }
            finally
            {
                log.Sink.Close();
            }
        }

        // The folders matching folderName (an IMAP LIST pattern), under parentFolderName when one is given.
        public FolderCollection DownloadFolders(bool subscribedOnly, string parentFolderName, string folderName)
        {
            string pattern = string.IsNullOrEmpty(parentFolderName) ? folderName : parentFolderName + "/" + folderName;
            char separator = ImapFolders.Separator(client);
            return new FolderCollection(ImapFolders.List(client, pattern, subscribedOnly)
                .Select(folder => folder.FullName.Replace(separator, '/')));
        }

        // Creates the folder and any missing parents; throws when it already exists.
        public bool CreateFolder(string folderName)
        {
            if (!ImapFolders.Create(client, folderName))
                throw new InvalidOperationException($"The folder \"{folderName}\" already exists.");
            return true;
        }

        public bool DeleteFolder(string folderName)
        {
            ImapFolders.Get(client, folderName).Delete();
            return true;
        }

        public bool SelectFolder(string folderName)
        {
            ImapFolders.Get(client, folderName).Open(FolderAccess.ReadWrite);
            return true;
        }

        // flags: as made by MessageFlagSet.SystemFlagsToString; date: the internal date (DateTime.MinValue for none).
        public bool UploadMessage(MailBee.Mime.MailMessage msg, string folderName, string flags, DateTime dateTimeString)
        {
            IMailFolder folder = ImapFolders.Get(client, folderName);
            var request = new AppendRequest(msg.Mime, MessageFlagSet.Parse(flags, out List<string> keywords), keywords);
            if (dateTimeString != DateTime.MinValue)
                request.InternalDate = new DateTimeOffset(dateTimeString);
            try
            {
                folder.Append(request);
            }
            catch (ImapCommandException error) when (ImapFolders.IsTooLarge(error))
            {
                throw new InvalidOperationException($"The server refused the upload to \"{folderName}\": message too large ({error.ResponseText}).", error);
            }
            return true;
        }
    }

    // The folders found by Imap.DownloadFolders ("/"-separated names).
    public class FolderCollection
    {
        private readonly List<string> names;

        internal FolderCollection(IEnumerable<string> names)
        {
            this.names = names.ToList();
        }

        public int Count => names.Count;
    }
}
