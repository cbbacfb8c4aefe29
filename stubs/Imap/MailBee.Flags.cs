// Stand-in for MailBee.NET's IMAP message flags: the IMAP system flags and their text form ("\Seen ..."),
// mapped to MailKit's MessageFlags for uploads.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;

namespace MailBee.ImapMail
{
    [Flags]
    public enum SystemMessageFlags
    {
        Seen = 1,
        Answered = 2,
        Flagged = 4,
        Deleted = 8,
        Draft = 16,
    }

    public static class MessageFlagSet
    {
        private static readonly (SystemMessageFlags Flag, string Text, MessageFlags MailKitFlag)[] Table =
        {
            (SystemMessageFlags.Seen, @"\Seen", MessageFlags.Seen),
            (SystemMessageFlags.Answered, @"\Answered", MessageFlags.Answered),
            (SystemMessageFlags.Flagged, @"\Flagged", MessageFlags.Flagged),
            (SystemMessageFlags.Deleted, @"\Deleted", MessageFlags.Deleted),
            (SystemMessageFlags.Draft, @"\Draft", MessageFlags.Draft),
        };

        // For example "\Seen \Flagged".
        public static string SystemFlagsToString(SystemMessageFlags flags)
        {
            return string.Join(" ", Table.Where(entry => flags.HasFlag(entry.Flag)).Select(entry => entry.Text));
        }

        // The system flags in a flags text; any other word is a keyword.
        internal static MessageFlags Parse(string flags, out List<string> keywords)
        {
            MessageFlags result = MessageFlags.None;
            keywords = new List<string>();
            foreach (string word in (flags ?? string.Empty).Trim('(', ')').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = Table.FirstOrDefault(entry => string.Equals(entry.Text, word, StringComparison.OrdinalIgnoreCase));
                if (match.Text != null)
                    result |= match.MailKitFlag;
                else
                    keywords.Add(word);
            }
            return result;
        }
    }
}
