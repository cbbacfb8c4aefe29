using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;
using Xunit;

namespace PSTConverterWizard.Tests
{
    /// <summary>
    /// The IMAP target against the local dovecot server (imap/start.sh), from the window.
    /// </summary>
    public class ImapUploadTests
    {
        /// <summary>
        /// Connects without TLS (SecureSocketOptions.None) and logs in with the test account; the
        /// caller owns the client and must dispose it.
        /// </summary>
        private static ImapClient Server()
        {
            ImapClient client = new ImapClient();
            client.Connect("127.0.0.1", 10143, MailKit.Security.SecureSocketOptions.None);
            client.Authenticate("tester", "secret");
            return client;
        }

        private static void EmptyServer()
        {
            using (ImapClient client = Server())
            {
                // Deletes every personal folder except INBOX, longest full name first, so a child
                // such as "team/shared" goes before its parent "team".
                foreach (IMailFolder folder in client.GetFolders(client.PersonalNamespaces[0]).Where(f => !f.FullName.Equals("INBOX", StringComparison.OrdinalIgnoreCase)).OrderByDescending(f => f.FullName.Length))
                    folder.Delete();
                client.Disconnect(true);
            }
        }

        /// <summary>
        /// Returns subjects by message index from 0 to Count-1, so the assertions also check the
        /// order in which messages were appended.
        /// </summary>
        private static List<string> Subjects(string folderName)
        {
            using (ImapClient client = Server())
            {
                IMailFolder folder = client.GetFolder(folderName);
                folder.Open(FolderAccess.ReadOnly);
                List<string> subjects = Enumerable.Range(0, folder.Count).Select(i => folder.GetMessage(i).Subject).ToList();
                client.Disconnect(true);
                return subjects;
            }
        }

        private static List<string> FolderNames()
        {
            using (ImapClient client = Server())
            {
                // Lists full names under the first personal namespace, INBOX and parent folders
                // included.
                List<string> names = client.GetFolders(client.PersonalNamespaces[0]).Select(f => f.FullName).ToList();
                client.Disconnect(true);
                return names;
            }
        }

        /// <summary>
        /// Adds a two-message "Sent Items" mailbox next to the three-message "Inbox" from
        /// MboxSource.
        /// </summary>
        private static string TwoMailboxes()
        {
            string source = Samples.MboxSource();
            Samples.WriteMbox(Path.Combine(source, "Sent Items"), new[]
            {
                Samples.Message("Sent one", "First sent body.", new DateTime(2024, 6, 1)),
                Samples.Message("Sent two", "Second sent body.", new DateTime(2024, 6, 2)),
            });
            return source;
        }

        /// <summary>
        /// Picks the "IMAP account" target with an empty destination and every non-root node
        /// checked, lets the caller set step-two options, then converts. Without an answer
        /// function, Wizard.Convert clicks "OK" in each box. The caller must dispose the returned
        /// wizard.
        /// </summary>
        private static Wizard Upload(string source, Action<MainWindow> options, Func<string, string> answer = null)
        {
            Wizard wizard = new Wizard();
            wizard.Choose(source, "IMAP account", "", null, options);
            wizard.Convert(answer);
            return wizard;
        }

        /// <summary>
        /// Searches child controls recursively; Single throws unless exactly one control has the
        /// name.
        /// </summary>
        private static void Set(MainWindow window, string name, string text)
        {
            window.Controls.Find(name, true).Single().Text = text;
        }

        /// <summary>
        /// Runs once with the ImapLibrary setting at "0" and once at "1"; both runs must give the
        /// same folders, subjects and log lines.
        /// </summary>
        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void UploadsCheckedMailboxesWithEitherClient(string library)
        {
            EmptyServer();
            string log = Path.Combine(Path.GetDirectoryName(typeof(MainWindow).Assembly.Location), "PSTConverterWizard.log");
            Wizard.WithSettings(new Dictionary<string, string> { { "ImapLibrary", library } }, () =>
            {
                using (Wizard wizard = Upload(TwoMailboxes(), window => Set(window, "txtDestinationAccount", "Migrated")))
                {
                    // Single fails if any second box, such as an error, came up during the job.
                    Assert.Equal("2511826750Migrated", wizard.Boxes.Single());
                    // Gives the window up to 30 seconds to close or hide by itself, before Dispose
                    // would close it.
                    Assert.True(SpinWait.SpinUntil(() => wizard.Window.IsDisposed || !wizard.Window.Visible, TimeSpan.FromSeconds(30)), "the window stayed open");
                }
            });
            // Subjects must come back in the order they were written to the mbox file.
            Assert.Equal(new[] { "Report attached", "Newsletter with logo", "Plain note" }, Subjects("Migrated21765Inbox"));
            Assert.Equal(new[] { "Sent one", "Sent two" }, Subjects("Migrated21765Sent Items"));
            // Only the last two lines of the log file are compared.
            Assert.Equal(new[] { "27561Migrated", "25348" }, File.ReadAllLines(log).Skip(File.ReadAllLines(log).Length - 2));
        }

        [Fact]
        public void DeleteFirstRemovesTheTargetFolderBeforeTheUpload()
        {
            EmptyServer();
            using (ImapClient client = Server())
            {
                // Creates a top-level message folder with one old message, which the upload is
                // expected to remove.
                IMailFolder old = client.GetFolder(client.PersonalNamespaces[0]).Create("OldTop", true);
                old.Append(Samples.Message("Old message", "old", new DateTime(2020, 1, 1)));
                client.Disconnect(true);
            }
            // The empty body disposes the wizard at once; Upload has already waited for the job to
            // end.
            using (Wizard wizard = Upload(Samples.MboxSource(), window =>
            {
                Set(window, "txtDestinationAccount", "OldTop");
                ((CheckBox)window.Controls.Find("chk_DeleteTargetFolder", true).Single()).Checked = true;
            }))
            {
            }
            // The old folder must be gone while the Inbox mailbox still arrives, here under
            // "21765Inbox" with its three messages.
            Assert.DoesNotContain("OldTop", FolderNames());
            Assert.Equal(3, Subjects("21765Inbox").Count);
        }

        [Fact]
        public void FolderNamesFollowTheHierarchyAndCleaningRules()
        {
            // "team/shared" makes a parent folder; the mailbox name loses what follows "!" and the
            // number after its last space, and the LIST wildcard "*" is cleaned by the name check.
            EmptyServer();
            string source = Samples.NewFolder();
            Samples.WriteMbox(Path.Combine(source, "Old*Mail 2020!x"), new[] { Samples.Message("Archived", "archived body", new DateTime(2020, 2, 2)) });
            using (Wizard wizard = Upload(source, window =>
            {
                Set(window, "txtDestinationAccount", "team/shared");
                ((CheckBox)window.Controls.Find("chk_SchemaValidate", true).Single()).Checked = true;
            }))
            {
            }
            // A folder named exactly "team" shows that "/" in the account text made a parent
            // folder.
            Assert.Contains("team", FolderNames());
            // Traced: "Old*Mail 2020!x" loses "!x", then " 2020", and "*" becomes "_", giving
            // "Old_Mail".
            Assert.Equal(new[] { "Archived" }, Subjects("team/shared21765Old_Mail"));
        }

        [Fact]
        public void RefusedLoginAsksAbortRetryIgnoreAndAbortStops()
        {
            EmptyServer();
            // The wrong password in the settings file makes the login fail.
            Wizard.WithSettings(new Dictionary<string, string> { { "ImapPassword", "wrong" } }, () =>
            {
                using (Wizard wizard = Upload(Samples.MboxSource(), window => Set(window, "txtDestinationAccount", "Refused"),
                    text => text == cls_Connection.strMessage_RetryAbort ? "Abort" : "OK"))
                {
                    // The retry box must come first, then the closing box, with no others between
                    // them.
                    Assert.Equal(new[] { cls_Connection.strMessage_RetryAbort, "2511826750Refused" }, wizard.Boxes);
                }
            });
            // Aborting the login must leave no folder starting with "Refused".
            Assert.DoesNotContain(FolderNames(), name => name.StartsWith("Refused"));
        }
    }
}
