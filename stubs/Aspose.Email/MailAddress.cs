// Stand-in for Aspose.Email's MailAddress and MailAddressCollection: a sender or recipient list
// of a MailMessage, kept as MimeKit mailbox addresses.
using System.Collections.Generic;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>One address; ToString gives the address text ("" when the message has none).</summary>
    public class MailAddress
    {
        internal MailAddress(MailboxAddress mailbox)
        {
            Mailbox = mailbox;
        }

        /// <summary>The MimeKit mailbox, null for an empty address.</summary>
        internal MailboxAddress Mailbox { get; }

        /// <summary>A mailbox from a display name and an address text that is kept as given.</summary>
        internal static MailAddress Create(string name, string address)
        {
            if (string.IsNullOrEmpty(address) && string.IsNullOrEmpty(name))
                return new MailAddress(null);

            // The Address setter keeps the text unchecked, so addresses that are not RFC 5322
            // (such as Exchange X.500 names read from an MSG) survive.
            var mailbox = new MailboxAddress(name ?? string.Empty, "x@x");
            mailbox.Address = address ?? string.Empty;
            return new MailAddress(mailbox);
        }

        public override string ToString()
        {
            if (Mailbox == null)
                return string.Empty;
            return Mailbox.Address.Length > 0 ? Mailbox.Address : Mailbox.Name ?? string.Empty;
        }
    }

    /// <summary>The To, CC or Bcc list of a MailMessage.</summary>
    public class MailAddressCollection
    {
        internal readonly List<MailAddress> Items = new List<MailAddress>();

        internal MailAddressCollection(IEnumerable<MailboxAddress> mailboxes)
        {
            foreach (MailboxAddress mailbox in mailboxes)
                Items.Add(new MailAddress((MailboxAddress)mailbox.Clone()));
        }

        public int Count => Items.Count;

        /// <summary>The addresses joined with ", ".</summary>
        public override string ToString()
        {
            return string.Join(", ", Items);
        }

        internal void CopyTo(InternetAddressList list)
        {
            foreach (MailAddress address in Items)
                list.Add((MailboxAddress)address.Mailbox.Clone());
        }
    }
}
