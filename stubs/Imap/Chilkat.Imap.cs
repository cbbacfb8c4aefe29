// Stand-in for Chilkat's IMAP component (Imap, Mailboxes, Email): hands the connection, folders and uploads on
// to MailKit and MimeKit. Failures come back as false (or null), not as exceptions. UnlockComponent is the
// product's licence check, which no key passes here.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using StandIns;

namespace Chilkat
{
    public class Imap
    {
        private readonly ImapClient client = new ImapClient();

        public bool Ssl { get; set; }

        public int Port { get; set; } = 143;

        // The server's hierarchy delimiter; the callers' own "/" until logged in.
        public string SeparatorChar => client.IsAuthenticated ? ImapFolders.Separator(client).ToString() : "/";

        // The licence check: always refused.
        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }

        // Uses Port, and TLS from the start when Ssl is set.
        public bool Connect(string hostname)
        {
            return Try(() => client.Connect(hostname, Port, Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None));
        }

        public bool Login(string login, string password)
        {
            return Try(() => client.Authenticate(login, password));
        }

        public bool Disconnect()
        {
            return client.IsConnected && Try(() => client.Disconnect(true));
        }

        // The mailboxes matching reference + pattern (IMAP LIST), with the server's names; null on failure.
        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            try
            {
                return new Mailboxes(ImapFolders.List(client, reference + wildcardedMailbox, false).Select(folder => folder.FullName));
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Creates the mailbox and any missing parents; false when it exists already or the server refuses.
        public bool CreateMailbox(string mailbox)
        {
            try
            {
                return ImapFolders.Create(client, mailbox);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteMailbox(string mailbox)
        {
            return Try(() => ImapFolders.Get(client, mailbox).Delete());
        }

        public bool AppendMail(string mailbox, Email email)
        {
            return Try(() => ImapFolders.Get(client, mailbox).Append(new AppendRequest(email.Mime, MessageFlags.None)));
        }

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Mailboxes
    {
        private readonly List<string> names;

        internal Mailboxes(IEnumerable<string> names)
        {
            this.names = names.ToList();
        }

        public int Count => names.Count;

        public string GetName(int index)
        {
            return names[index];
        }
    }

    public class Email
    {
        internal MimeMessage Mime { get; private set; }

        // False when the file cannot be read as a message.
        public bool LoadEml(string emlPath)
        {
            try
            {
                Mime = MimeMessage.Load(emlPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
