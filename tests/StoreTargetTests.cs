/*
 * Checks the PST, Office 365 and Lotus Notes targets by reading back what each one wrote. PST
 * files are opened with Aspose.Email's PersonalStorage. Office 365 and Notes output is read as
 * files under temp folders named in the settings file. Most tests go through Run, which converts
 * the three-message Inbox. Others set MainWindow's private fields by reflection and call
 * CheckPstSize or ReadFolderStructure directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Storage.Pst;
using Xunit;

namespace PSTConverterWizard.Tests
{
    /// <summary>
    /// PST, Office 365 and Lotus Notes, read back from what their stand-ins stored.
    /// </summary>
    public class StoreTargetTests
    {
        /// <summary>
        /// Subjects in ThreeMessages order.
        /// </summary>
        private static readonly string[] Subjects = { "Report attached", "Newsletter with logo", "Plain note" };

        private static void Run(string target, string destination = "")
        {
            using (Wizard wizard = new Wizard())
            {
                wizard.Choose(Samples.MboxSource(), target, destination);
                wizard.Convert();
                // The last box must be the completion message; an earlier error box would not
                // satisfy this.
                Assert.StartsWith("Conversion completed", wizard.Boxes.Last());
            }
        }

        [Fact]
        public void PstHoldsEveryMessageInTheMailboxFolder()
        {
            string destination = Path.Combine(Samples.NewFolder(), "Converted");
            Run("PST", destination);
            // Single requires exactly one .pst file in the destination.
            string pst = Directory.GetFiles(destination, "*.pst").Single();
            using (PersonalStorage storage = PersonalStorage.FromFile(pst))
            {
                // The root must hold exactly one subfolder, the mailbox, with its messages in mbox
                // order.
                FolderInfo inbox = storage.RootFolder.GetSubFolders().Single();
                Assert.Equal("Inbox", inbox.DisplayName);
                Assert.Equal(Subjects, inbox.GetContents().Select(m => m.Subject));
            }
        }

        [Fact]
        public void PstSplitStartsTheNextFileWithTheSameFolder()
        {
            string folder = Samples.NewFolder();
            using (Wizard wizard = new Wizard())
            {
                // Sets up by hand the state a running split would have: an open file with an
                // Inbox, base name, file number 1 and a 1,000,000-byte limit.
                PersonalStorage first = PersonalStorage.Create(Path.Combine(folder, "Mail.pst"), FileFormatVersion.Unicode);
                FolderInfo inbox = first.RootFolder.AddSubFolder("Inbox");
                Dictionary<string, object> fields = new Dictionary<string, object>
                {
                    { "pstStorage", first }, { "strPstBaseFilename", Path.Combine(folder, "Mail") },
                    { "strPstFilename", Path.Combine(folder, "Mail.pst") }, { "intPstFileNumber", 1 }, { "lngPstSplitSize", 1000000L },
                };
                // Private instance fields set by reflection; each name must match a MainWindow
                // field exactly.
                foreach (KeyValuePair<string, object> field in fields)
                    typeof(MainWindow).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard.Window, field.Value);
                MethodInfo checkPstSize = typeof(MainWindow).GetMethod("CheckPstSize", BindingFlags.NonPublic | BindingFlags.Instance);

                // arguments[0] is read back after each call to see which folder CheckPstSize
                // leaves to continue in.
                object[] arguments = { inbox, "Inbox", "Inbox" };
                checkPstSize.Invoke(wizard.Window, arguments);
                // Under the 1,000,000-byte limit, the same Inbox folder stays in use.
                Assert.Same(inbox, arguments[0]);

                // With the limit lowered to 10 bytes, the next check must start a new file, and
                // the message added to the returned folder must land there.
                typeof(MainWindow).GetField("lngPstSplitSize", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard.Window, 10L);
                checkPstSize.Invoke(wizard.Window, arguments);
                ((FolderInfo)arguments[0]).AddMessage(Aspose.Email.Mapi.MapiMessage.FromMailMessage(Aspose.Email.MailMessage.Load(Samples.EmlSource() + "/Saved/message3.eml")));
                // Disposes the storage the field holds after the split, so the new file can be
                // reopened below.
                wizard.Field<PersonalStorage>("pstStorage").Dispose();
            }
            using (PersonalStorage second = PersonalStorage.FromFile(Path.Combine(folder, "Mail_2.pst")))
            {
                // message3.eml is "Plain note", and it must be the only message in Mail_2.pst's
                // Inbox.
                Assert.Equal("Plain note", second.RootFolder.GetSubFolders().Single(f => f.DisplayName == "Inbox").GetContents().Single().Subject);
            }
        }

        [Theory]
        [InlineData("Office 365")]
        [InlineData("Office 365 (reconnect when unavailable)")]
        public void Office365StoresEveryMessageMarkedRead(string target)
        {
            // Office365Url points at a temp folder; messages are expected as .eml files under the
            // account name and Inbox.
            string url = Samples.NewFolder();
            Wizard.WithSettings(new Dictionary<string, string> { { "Office365Url", url } }, () => Run(target));
            string inbox = Path.Combine(url, "tester@example.com", "Inbox");
            string[] messages = Directory.GetFiles(inbox, "*.eml");
            // Both sides are sorted, because file order need not follow append order.
            Assert.Equal(Subjects.OrderBy(s => s), messages.Select(m => Samples.Read(m).Subject).OrderBy(s => s));
            string[] flags = File.ReadAllLines(Path.Combine(inbox, "readflags.txt"));
            // Each stored file name, without its extension and followed by " read", must appear as
            // a line of readflags.txt.
            Assert.All(messages, m => Assert.Contains(Path.GetFileNameWithoutExtension(m) + " read", flags));
        }

        /// <summary>
        /// Reads a made mailbox straight into the Inbox folder through the given client.
        /// </summary>
        private static void ReadIntoInbox(int savingType, IEWSClient client, ExchangeFolderInfo inbox)
        {
            // Skips the window steps: sets Client and tempFilename by reflection, then reads the
            // Inbox mailbox file into the given folder's Uri with the given savingType.
            string source = Samples.MboxSource();
            using (Wizard wizard = new Wizard())
            {
                typeof(MainWindow).GetField("Client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard.Window, client);
                typeof(MainWindow).GetField("tempFilename", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard.Window, wizard.Field<string>("strTempPath"));
                wizard.Window.ReadFolderStructure(savingType, null, inbox.Uri, Path.Combine(source, "Inbox"), "Inbox", inbox, null, null, null);
            }
        }

        [Fact]
        public void Office365ReconnectsOnUnauthorized()
        {
            string url = Samples.NewFolder();
            Wizard.WithSettings(new Dictionary<string, string> { { "Office365Url", url } }, () =>
            {
                // The client is disposed before it is passed in, yet three messages are expected,
                // so with this savingType ReadFolderStructure must reach the store some other way.
                IEWSClient expired = EWSClient.GetEWSClient(url, "tester@example.com", "secret", "");
                ExchangeFolderInfo inbox = expired.CreateFolder(expired.MailboxInfo.RootUri, "Inbox");
                expired.Dispose();
                ReadIntoInbox(11, expired, inbox);
            });
            Assert.Equal(3, Directory.GetFiles(Path.Combine(url, "tester@example.com", "Inbox"), "*.eml").Length);
        }

        /// <summary>
        /// A client whose first append fails, as when the server is briefly unavailable.
        /// </summary>
        private sealed class FirstAppendFails : IEWSClient
        {
            private readonly IEWSClient client;
            /// <summary>
            /// Set on the first append, so exactly one exception is thrown and every later call
            /// goes through to the wrapped client.
            /// </summary>
            private bool failed;

            public FirstAppendFails(IEWSClient client)
            {
                this.client = client;
            }

            public ExchangeMailboxInfo MailboxInfo => client.MailboxInfo;

            public string AppendMessage(string folderUri, Aspose.Email.MailMessage message)
            {
                if (!failed)
                {
                    failed = true;
                    // Imitates the web error a briefly unavailable server returns.
                    throw new System.Net.WebException("The remote server returned an error: (503) Server Unavailable.");
                }
                return client.AppendMessage(folderUri, message);
            }

            /// <summary>
            /// The other members pass straight through to the wrapped client.
            /// </summary>
            public void SetReadFlag(string messageId, bool isRead) => client.SetReadFlag(messageId, isRead);

            public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder) => client.FolderExists(parentFolderUri, folderName, out folder);

            public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName) => client.CreateFolder(parentFolderUri, folderName);

            public void Dispose() => client.Dispose();
        }

        [Fact]
        public void Office365WithoutReconnectTriesAFailedAppendAgain()
        {
            string url = Samples.NewFolder();
            IEWSClient client = EWSClient.GetEWSClient(url, "tester@example.com", "secret", "");
            ExchangeFolderInfo inbox = client.CreateFolder(client.MailboxInfo.RootUri, "Inbox");
            // Three files despite the first append throwing means the failed message was appended
            // again.
            ReadIntoInbox(24, new FirstAppendFails(client), inbox);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(url, "tester@example.com", "Inbox"), "*.eml").Length);
        }

        [Fact]
        public void LotusNotesKeepsOneDocumentPerMessage()
        {
            // NotesDatabase points at a temp folder; each document is a directory under Inbox with
            // items.txt, body.html and Attachments.
            string database = Samples.NewFolder();
            Wizard.WithSettings(new Dictionary<string, string> { { "NotesDatabase", database } }, () => Run("Lotus Notes"));
            string[] documents = Directory.GetDirectories(Path.Combine(database, "Inbox"));
            Assert.Equal(3, documents.Length);
            // Single picks the one document whose items.txt holds this subject; none or several
            // would fail.
            string report = documents.Single(d => File.ReadAllText(Path.Combine(d, "items.txt")).Contains("Subject=Report attached"));
            Assert.Contains("Please find the report.", File.ReadAllText(Path.Combine(report, "body.html")));
            // The attachment must be stored with its text unchanged.
            Assert.Equal(Samples.AttachmentText, File.ReadAllText(Path.Combine(report, "Attachments", "report.txt")));
        }
    }
}
