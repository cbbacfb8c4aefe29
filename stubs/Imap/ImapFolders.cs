// Shared by the IMAP client stand-ins (Aspose, MailBee, Chilkat): maps the callers' "/"-separated folder
// paths onto the server's own hierarchy and hands the folder work on to MailKit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Net.Imap;

namespace StandIns
{
    internal static class ImapFolders
    {
        // The server's hierarchy delimiter in the personal namespace.
        internal static char Separator(ImapClient client)
        {
            RequireLogin(client);
            return client.PersonalNamespaces[0].DirectorySeparator;
        }

        // "Parent/Child" in the server's form; empty levels (leading, doubled or trailing "/") are dropped.
        internal static string ToServerPath(ImapClient client, string path)
        {
            string[] levels = Levels(path);
            if (levels.Length == 0)
                throw new ArgumentException("Empty folder name.", nameof(path));
            return string.Join(Separator(client).ToString(), levels);
        }

        // The folder, or FolderNotFoundException.
        internal static IMailFolder Get(ImapClient client, string path)
        {
            return Find(client, path) ?? throw new FolderNotFoundException(path);
        }

        // The folder, or null when the server does not have it (asked anew each time: MailKit's
        // GetFolder answers from its cache, which misses folders deleted by other sessions).
        internal static IMailFolder Find(ImapClient client, string path)
        {
            char separator = Separator(client);
            string wanted = InboxUpper(ToServerPath(client, path), separator);
            return AllFolders(client, false)
                .FirstOrDefault(folder => InboxUpper(folder.FullName, separator) == wanted);
        }

        // Creates the folder and any missing parent levels. False when the folder already exists.
        internal static bool Create(ImapClient client, string path)
        {
            if (Find(client, path) != null)
                return false;

            string[] levels = Levels(path);
            IMailFolder parent = client.GetFolder(client.PersonalNamespaces[0]);
            for (int i = 0; i < levels.Length; i++)
            {
                IMailFolder existing = i < levels.Length - 1 ? Find(client, string.Join("/", levels, 0, i + 1)) : null;
                parent = existing ?? parent.Create(levels[i], true);
            }
            return true;
        }

        // The folders matching an IMAP LIST pattern written with "/" ("*" any text, "%" any text within one level).
        internal static List<IMailFolder> List(ImapClient client, string pattern, bool subscribedOnly)
        {
            char separator = Separator(client);
            string serverPattern = string.Join(separator.ToString(), pattern.Split('/'));
            var regex = new Regex("^" + Regex.Escape(InboxUpper(serverPattern, separator))
                .Replace(@"\*", ".*")
                .Replace("%", "[^" + Regex.Escape(separator.ToString()) + "]*") + "$", RegexOptions.Singleline);

            return AllFolders(client, subscribedOnly)
                .Where(folder => regex.IsMatch(InboxUpper(folder.FullName, separator)))
                .ToList();
        }

        // Every folder of the personal namespace, from a fresh LIST (or LSUB).
        private static IEnumerable<IMailFolder> AllFolders(ImapClient client, bool subscribedOnly)
        {
            return client.GetFolders(client.PersonalNamespaces[0], StatusItems.None, subscribedOnly)
                .Where(folder => folder.Exists);
        }

        // Whether the server refused an APPEND for the message's size (by the wording of its reply).
        internal static bool IsTooLarge(ImapCommandException error)
        {
            string text = error.ResponseText ?? error.Message;
            return new[] { "too large", "too big", "larger than", "maximum size", "size limit" }
                .Any(words => text.IndexOf(words, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string[] Levels(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // INBOX is the one name IMAP compares without case.
        private static string InboxUpper(string name, char separator)
        {
            bool isInbox = name.StartsWith("INBOX", StringComparison.OrdinalIgnoreCase)
                && (name.Length == 5 || name[5] == separator);
            return isInbox ? "INBOX" + name.Substring(5) : name;
        }

        private static void RequireLogin(ImapClient client)
        {
            if (!client.IsAuthenticated)
                throw new ServiceNotAuthenticatedException("The IMAP client is not logged in.");
        }
    }
}
