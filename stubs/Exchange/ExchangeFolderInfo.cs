// Stand-in for Aspose.Email's ExchangeFolderInfo and the mailbox information of an EWS client.
// No Exchange server can be had: the stand-in mailbox is a local folder (see EWSClient.cs), so a
// folder's Uri is the full path of its directory.
namespace Aspose.Email.Clients.Exchange
{
    public class ExchangeFolderInfo
    {
        internal ExchangeFolderInfo(string uri, string displayName)
        {
            Uri = uri;
            DisplayName = displayName;
        }

        public string Uri { get; }

        public string DisplayName { get; }
    }

    public class ExchangeMailboxInfo
    {
        internal ExchangeMailboxInfo(string rootUri)
        {
            RootUri = rootUri;
        }

        // The Uri of the mailbox's top folder.
        public string RootUri { get; }
    }
}
