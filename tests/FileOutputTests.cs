/*
 * Runs each file target end to end through the wizard, as a user would, then reads the results
 * back with MimeKit, MsgReader and the file system. Run converts into a fresh Converted folder and
 * requires a message box that starts with Conversion completed. Its optional check argument picks
 * which tree nodes get ticked, and options sets window controls, as Check does for the duplicate
 * filter. Most tests build their own source with Samples.WriteMbox, so that subjects, dates and
 * attachments lead to known file names. They then compare those names, counts or contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MimeKit;
using Xunit;

namespace PSTConverterWizard.Tests
{
    /// <summary>
    /// Each file output, started from the window on made input, as a user would.
    /// </summary>
    public class FileOutputTests
    {
        /// <summary>
        /// These are the three sample subjects in the order they come out of the sample Inbox; the
        /// tests that compare sequences rely on this order.
        /// </summary>
        private static readonly string[] Subjects = { "Report attached", "Newsletter with logo", "Plain note" };

        /// <summary>
        /// Returns the destination root, so callers add Inbox or a folder path themselves. The
        /// completion check runs inside the using block, while the wizard and its recorded Boxes
        /// still exist.
        /// </summary>
        private static string Run(string target, string source = null, Func<TreeNode, bool> check = null, Action<MainWindow> options = null)
        {
            string destination = Path.Combine(Samples.NewFolder(), "Converted");
            using (Wizard wizard = new Wizard())
            {
                wizard.Choose(source ?? Samples.MboxSource(), target, destination, check, options);
                wizard.Convert();
                Assert.Contains(wizard.Boxes, box => box.StartsWith("Conversion completed"));
            }
            return destination;
        }

        /// <summary>
        /// Controls.Find searches the whole control tree for the name, and Single fails the test if
        /// there is no such checkbox or more than one.
        /// </summary>
        private static void Check(MainWindow window, string name)
        {
            ((CheckBox)window.Controls.Find(name, true).Single()).Checked = true;
        }

        private static List<MimeMessage> ReadMbox(string path)
        {
            List<MimeMessage> messages = new List<MimeMessage>();
            using (FileStream stream = File.OpenRead(path))
            {
                // Parses the file as an mbox and reads message after message until the stream
                // ends, so the list keeps file order.
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                while (!parser.IsEndOfStream)
                    messages.Add(parser.ParseMessage());
            }
            return messages;
        }

        [Fact]
        public void MsgWithReportAndLogLines()
        {
            string source = Samples.MboxSource();
            string[] files = Samples.Files(Run("MSG", source), "*.msg");
            string programFolder = Path.GetDirectoryName(typeof(MainWindow).Assembly.Location);
            // MigrationReport.txt and the log sit in the program folder, not in the destination.
            // Only their last lines are compared, so anything written there before this run does
            // not count.
            string[] report = File.ReadAllLines(Path.Combine(programFolder, "MigrationReport.txt"));
            // The report must end with the source's Inbox path and that folder's count of three
            // messages.
            Assert.Equal(new[] { "Resetting To-" + source + "\\Inbox", "Total Messages From Above Folder - 3" }, report.Skip(report.Length - 2));
            // One mailbox item here is the sample source's single Inbox.
            Assert.Equal("Conversion completed: 1 mailbox item(s) converted to MSG.", File.ReadAllLines(Path.Combine(programFolder, "PSTConverterWizard.log")).Last());
            Assert.Equal(Subjects.Select(s => s + ".msg").OrderBy(s => s), files.Select(Path.GetFileName).OrderBy(s => s));
            // The MSG for the report message is picked by its name and opened with MsgReader to
            // check the subject, the body and the single attachment.
            using (MsgReader.Outlook.Storage.Message message = new MsgReader.Outlook.Storage.Message(files.Single(f => f.EndsWith("Report attached.msg"))))
            {
                Assert.Equal("Report attached", message.Subject);
                Assert.Contains("Please find the report.", message.BodyText);
                Assert.Equal("report.txt", ((MsgReader.Outlook.Storage.Attachment)message.Attachments.Single()).FileName);
            }
        }

        [Fact]
        public void EmlKeepsAttachmentsAndInlineImages()
        {
            string folder = Path.Combine(Run("EML"), "Inbox");
            Assert.Equal(3, Samples.Files(folder, "*.eml").Length);
            MimeMessage report = Samples.Read(Path.Combine(folder, "Report attached.eml"));
            // Single asserts that the report message carries exactly one attachment.
            MimePart attachment = (MimePart)report.Attachments.Single();
            Assert.Equal("report.txt", attachment.FileName);
            Assert.Equal(Samples.AttachmentText, ((TextPart)attachment).Text);
            MimeMessage html = Samples.Read(Path.Combine(folder, "Newsletter with logo.eml"));
            // The newsletter keeps its HTML reference to the image by content id.
            Assert.Contains("cid:logo.png", html.HtmlBody);
            MimePart logo = html.BodyParts.OfType<MimePart>().Single(p => p.ContentType.MediaType == "image");
            // The image part keeps the matching Content-Id, so the inline reference still
            // resolves.
            Assert.Equal("logo.png", logo.ContentId);
        }

        [Fact]
        public void EmlForSieveAddsTheSieveExtension()
        {
            string source = Samples.NewFolder();
            // Four messages are written, two of them with the subject Plain note. Four .eml.sieve
            // files show that the repeated subject gets its own file instead of overwriting the
            // first.
            Samples.WriteMbox(Path.Combine(source, "Inbox"), Samples.ThreeMessages().Concat(new[] { Samples.Message("Plain note", "Another note.", new DateTime(2024, 1, 13)) }));
            Assert.Equal(4, Samples.Files(Run("EML for SIEVE", source), "*.eml.sieve").Length);
        }

        [Fact]
        public void HtmlHasHeaderBlockBodyAndAttachmentLinks()
        {
            string folder = Path.Combine(Run("HTML"), "Inbox");
            string page = File.ReadAllText(Path.Combine(folder, "Report attached.html"));
            Assert.Contains("Subject: Report attached", page);
            Assert.Contains("Please find the report.", page);
            // The link is relative to the page and points into the Attachments folder beside it.
            Assert.Contains("<a href='Attachments/report.txt'>", page);
            Assert.Equal(Samples.AttachmentText, File.ReadAllText(Path.Combine(folder, "Attachments", "report.txt")));
            // The HTML target writes no MSG files.
            Assert.Empty(Samples.Files(folder, "*.msg"));
        }

        [Theory]
        [InlineData("HTML")]
        [InlineData("Document")]
        public void TwoAttachmentsWithOneNameAreBothKept(string target)
        {
            string source = Samples.NewFolder();
            // Two messages, each with an attachment named invoice.txt but holding different text.
            Samples.WriteMbox(Path.Combine(source, "Inbox"), new[] { "first copy", "second copy" }.Select((text, i) =>
            {
                MimeMessage message = Samples.Message("Invoice " + i, "", new DateTime(2024, 7, 1).AddDays(i));
                BodyBuilder builder = new BodyBuilder { TextBody = "See attached." };
                builder.Attachments.Add("invoice.txt", Encoding.UTF8.GetBytes(text), new ContentType("text", "plain"));
                message.Body = builder.ToMessageBody();
                return message;
            }));
            string folder = Path.Combine(Run(target, source), "Inbox", "Attachments");
            // Both texts must be found among the files in the shared Attachments folder. Sorting
            // the texts makes the check independent of which file name each copy got.
            Assert.Equal(new[] { "first copy", "second copy" }, Directory.GetFiles(folder).Select(File.ReadAllText).OrderBy(text => text));
        }

        [Fact]
        public void MhtmlIsOneRelatedFileWithTheImage()
        {
            string[] files = Samples.Files(Run("MHTML"), "*.mhtml");
            // There is one MHTML file per sample message.
            Assert.Equal(3, files.Length);
            MimeMessage page = Samples.Read(files.Single(f => f.EndsWith("Newsletter with logo.mhtml")));
            // The newsletter's file is a MIME document whose parts include the PNG logo alongside
            // the HTML body.
            Assert.Contains(page.BodyParts, part => part.ContentType.MimeType == "image/png");
            Assert.Contains("Hello", page.HtmlBody);
        }

        [Fact]
        public void OneMboxForTheRun()
        {
            string source = Samples.ThunderbirdSource();
            string destination = Run("MBOX (one file)", source);
            // The single mbox is named after the source folder and sits at the destination root.
            List<MimeMessage> messages = ReadMbox(Path.Combine(destination, Path.GetFileName(source) + ".mbox"));
            // Every message of the tree goes into it, in order: the three Inbox messages first,
            // then the two from Projects.
            Assert.Equal(Subjects.Concat(new[] { "Project kickoff", "Project review" }), messages.Select(m => m.Subject));
        }

        [Fact]
        public void AttachmentsOnly()
        {
            string folder = Path.Combine(Run("Attachments only"), "Inbox");
            Assert.Equal(Samples.AttachmentText, File.ReadAllText(Path.Combine(folder, "Attachments", "report.txt")));
            // Only the attachment is written: no pages and no MSG files appear in the Inbox
            // folder.
            Assert.Empty(Samples.Files(folder, "*.html"));
            Assert.Empty(Samples.Files(folder, "*.msg"));
        }

        [Fact]
        public void EmlWithTheMessageDateAsFileTime()
        {
            string file = Path.Combine(Run("EML with the message date"), "Inbox", "Plain note.eml");
            // The file's last write time must equal the message's Date header, compared in UTC.
            Assert.Equal(Samples.Read(file).Date.UtcDateTime, File.GetLastWriteTimeUtc(file));
        }

        [Fact]
        public void MboxPerFolderFromAThunderbirdTree()
        {
            // Inbox.msf is checked too: it is no mailbox, IsValidFolder passes it over.
            string destination = Run("MBOX per folder", Samples.ThunderbirdSource());
            // Each mailbox becomes its own .mbox file: the Inbox at the root, and Projects in an
            // Inbox folder below it.
            Assert.Equal(Subjects, ReadMbox(Path.Combine(destination, "Inbox.mbox")).Select(m => m.Subject));
            Assert.Equal(new[] { "Project kickoff", "Project review" }, ReadMbox(Path.Combine(destination, "Inbox", "Projects.mbox")).Select(m => m.Subject));
            // Exactly two .mbox files are written, so Inbox.msf produced none.
            Assert.Equal(2, Samples.Files(destination, "*.mbox").Length);

            // A checked folder: each mailbox file of its tree is written, not only the first.
            string source = Samples.NewFolder();
            // The Thunderbird tree is moved under a folder named Mail, so one tree node covers all
            // of it.
            Directory.Move(Samples.ThunderbirdSource(), Path.Combine(source, "Mail"));
            // A third mailbox, Archive, is added under Inbox.sbd next to Projects.
            Samples.WriteMbox(Path.Combine(source, "Mail", "Inbox.sbd", "Archive"), new[] { Samples.Message("Archived", "Old news.", new DateTime(2023, 1, 1)) });
            destination = Run("MBOX per folder", source, node => node.Text == "Mail");
            // Messages from every written .mbox are pooled and sorted. The expected set is exactly
            // the three messages of the mailboxes under Inbox.sbd.
            Assert.Equal(new[] { "Archived", "Project kickoff", "Project review" }, Samples.Files(destination, "*.mbox").SelectMany(ReadMbox).Select(m => m.Subject).OrderBy(s => s));
        }

        [Fact]
        public void Sieve()
        {
            string[] files = Samples.Files(Run("SIEVE"), "*.sieve");
            Assert.Equal(3, files.Length);
            // A sieve file name starts with the message's position, subject and folder. Plain note
            // is the third message, so its file starts with 3_Plain note_Inbox_-.
            string file = files.Single(f => Path.GetFileName(f).StartsWith("3_Plain note_Inbox_-"));
            Assert.Equal("Plain note", Samples.Read(file).Subject);
            // The name ends with the file's size in bytes; a file of 1200 bytes, for example,
            // would end in _-1200.sieve.
            Assert.EndsWith("_-" + new FileInfo(file).Length + ".sieve", file);
        }

        [Fact]
        public void CalendarAndContactsTakeOnlyTheirItems()
        {
            MimeMessage invitation = Samples.Message("Team meeting", "", new DateTime(2024, 3, 1, 9, 0, 0));
            // TextPart("calendar") makes a text/calendar body, here holding one VEVENT and a
            // METHOD line.
            invitation.Body = new TextPart("calendar") { Text = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Tests//EN\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\nUID:meeting-1@example.com\r\nDTSTAMP:20240301T090000Z\r\nDTSTART:20240305T100000Z\r\nDTEND:20240305T110000Z\r\nSUMMARY:Team meeting\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n" };
            MimeMessage card = Samples.Message("Contact card", "", new DateTime(2024, 3, 2, 9, 0, 0));
            // TextPart("vcard") makes a text/vcard body holding one contact.
            card.Body = new TextPart("vcard") { Text = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Carol Contact\r\nEMAIL:carol@example.com\r\nEND:VCARD\r\n" };
            string source = Samples.NewFolder();
            // The invitation, the card and a plain note share one Inbox, so each target has to
            // pick out only its own item.
            Samples.WriteMbox(Path.Combine(source, "Inbox"), new[] { invitation, card, Samples.Message("Plain note", "text", new DateTime(2024, 3, 3)) });

            // Calendar.vcs must hold the event, but neither the METHOD line nor anything from the
            // card.
            string calendar = File.ReadAllText(Path.Combine(Run("Calendar", source), "Inbox", "Calendar.vcs"));
            Assert.Contains("SUMMARY:Team meeting", calendar);
            Assert.DoesNotContain("METHOD:REQUEST", calendar);
            Assert.DoesNotContain("Carol", calendar);

            // Contacts.vcf must hold the card and no event.
            string contacts = File.ReadAllText(Path.Combine(Run("Contacts", source), "Inbox", "Contacts.vcf"));
            Assert.Contains("FN:Carol Contact", contacts);
            Assert.DoesNotContain("VEVENT", contacts);
        }

        [Fact]
        public void MessageIndex()
        {
            string[] lines = File.ReadAllLines(Path.Combine(Run("Message index"), "Inbox", "MessagesInfo.txt"));
            // The first line is the fixed header taken from cls_Variables.
            Assert.Equal(cls_Variables.strFileMessagesInfo_Header, lines[0]);
            // Each following line is one message with tab-separated fields. The fifth field is the
            // subject, and the rows follow mailbox order.
            Assert.Equal(Subjects, lines.Skip(1).Select(line => line.Split('\t')[4]));
            // The first message row must hold 1 in its sixth field.
            Assert.Equal("1", lines[1].Split('\t')[5]);
        }

        [Fact]
        public void OpimMboxWithItsCompanionFile()
        {
            string folder = Path.Combine(Run("OPIM MBOX"), "Inbox");
            // The mailbox is written as Inbox.mbox inside the Inbox folder.
            Assert.Equal(Subjects, ReadMbox(Path.Combine(folder, "Inbox.mbox")).Select(m => m.Subject));
            // A companion file named Inbox, with no extension, holds only the text MBox.
            Assert.Equal("MBox", File.ReadAllText(Path.Combine(folder, "Inbox")));
        }

        [Fact]
        public void DocumentOutput()
        {
            string folder = Path.Combine(Run("Document"), "Inbox");
            // The Document target names its pages by position, so Message_1.html is the first
            // message, the report.
            string page = File.ReadAllText(Path.Combine(folder, "Message_1.html"));
            Assert.Contains("Subject: Report attached", page);
            Assert.Contains("Please find the report.", page);
            Assert.Equal(Samples.AttachmentText, File.ReadAllText(Path.Combine(folder, "Attachments", "report.txt")));
            // There are three numbered pages, one per message.
            Assert.Equal(3, Samples.Files(folder, "Message_*.html").Length);
        }

        [Fact]
        public void FolderOfEmlFiles()
        {
            // A folder of loose EML files is the source here, and each message is written again
            // under its subject.
            string destination = Run("EML", Samples.EmlSource());
            Assert.Equal(Subjects.Select(s => s + ".eml").OrderBy(s => s), Samples.Files(destination, "*.eml").Select(Path.GetFileName).OrderBy(s => s));
        }

        [Fact]
        public void EightBitLatin1MessageKeepsItsAccents()
        {
            string source = Samples.NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "Saved"));
            // The file is written as ISO-8859-1 bytes with an 8bit transfer encoding and a
            // matching charset parameter. Each non-ASCII letter is therefore a single byte that
            // must be decoded with that charset.
            File.WriteAllBytes(Path.Combine(source, "Saved", "letter.eml"), Encoding.GetEncoding(28591).GetBytes("From: Alice Sender <alice@example.com>\r\nSubject: Greetings\r\nDate: Mon, 1 Jul 2024 09:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=iso-8859-1\r\nContent-Transfer-Encoding: 8bit\r\n\r\nGr\u00fc\u00dfe aus M\u00fcnchen\r\n"));
            // The converted message must give back the same text, accents included.
            Assert.Equal("Gr\u00fc\u00dfe aus M\u00fcnchen", Samples.Read(Samples.Files(Run("EML", source), "*.eml").Single()).TextBody.Trim());
        }

        [Fact]
        public void TrialStopsAfterTwentyFiveMessagesOfAMailbox()
        {
            string source = Samples.NewFolder();
            Samples.WriteMbox(Path.Combine(source, "Inbox"), Enumerable.Range(1, 30).Select(i => Samples.Message("Message " + i, "Body " + i, new DateTime(2024, 1, 1).AddHours(i))));
            // Thirty messages go into one mailbox, but only twenty-five EML files come out: the
            // trial limit per mailbox.
            Assert.Equal(25, Samples.Files(Run("EML", source), "*.eml").Length);
        }

        [Fact]
        public void DuplicateFilterSkipsARepeatedMessage()
        {
            string source = Samples.NewFolder();
            MimeMessage message = Samples.Message("Repeated", "Same message", new DateTime(2024, 4, 1));
            // The same MimeMessage object is written twice, so both copies carry identical headers
            // and body.
            Samples.WriteMbox(Path.Combine(source, "Inbox"), new[] { message, message, Samples.Message("Other", "Other message", new DateTime(2024, 4, 2)) });
            string destination = Run("EML", source, options: window => Check(window, "chk_DuplicateFilter"));
            // With the filter ticked, the repeat is dropped and only two files remain.
            Assert.Equal(new[] { "Other.eml", "Repeated.eml" }, Samples.Files(destination, "*.eml").Select(Path.GetFileName));
        }

        [Fact]
        public void SameSubjectGetsTheCounterSuffix()
        {
            string source = Samples.NewFolder();
            // Two messages share one subject.
            Samples.WriteMbox(Path.Combine(source, "Inbox"), new[] { Samples.Message("Same", "first", new DateTime(2024, 5, 1)), Samples.Message("Same", "second", new DateTime(2024, 5, 2)) });
            string folder = Path.Combine(Run("EML", source), "Inbox");
            // The first message keeps the plain name Same.eml.
            Assert.Equal("first", ((TextPart)Samples.Read(Path.Combine(folder, "Same.eml")).Body).Text.Trim());
            // The second gets the counter suffix, Same_2.eml; the body text shows which message
            // went where.
            Assert.Equal("second", ((TextPart)Samples.Read(Path.Combine(folder, "Same_2.eml")).Body).Text.Trim());
        }

        [Fact]
        public void MboxWhoseFirstMessageHasNoFromLineKeepsEveryMessage()
        {
            string source = Samples.NewFolder();
            string inbox = Path.Combine(source, "Inbox");
            Samples.WriteMbox(inbox, new[] { "First", "Second", "Third" }.Select((s, i) => Samples.Message(s, "Body " + i, new DateTime(2024, 6, 1).AddHours(i))));
            string text = File.ReadAllText(inbox);
            // Cutting off everything up to the first newline removes the opening From line, so the
            // file starts directly with the first message's headers.
            File.WriteAllText(inbox, text.Substring(text.IndexOf('\n') + 1));
            // All three messages must still come out.
            Assert.Equal(new[] { "First.eml", "Second.eml", "Third.eml" }, Samples.Files(Run("EML", source), "*.eml").Select(Path.GetFileName));
        }

        [Fact]
        public void CheckedFolderHoldingAnSbdTreeConvertsItsSubfolders()
        {
            string source = Samples.NewFolder();
            Directory.Move(Samples.ThunderbirdSource(), Path.Combine(source, "Mail"));
            // With only Mail ticked, the EML run must yield exactly the two Projects messages from
            // the .sbd tree under it.
            string destination = Run("EML", source, node => node.Text == "Mail");
            Assert.Equal(new[] { "Project kickoff.eml", "Project review.eml" }, Samples.Files(destination, "*.eml").Select(Path.GetFileName));
        }

        [Fact]
        public void CheckedSubfolderOfAnSbdTreeResolvesToItsMailbox()
        {
            // Ticking the Projects node converts that mailbox into an Inbox/Projects folder under
            // the destination.
            string destination = Run("EML", Samples.ThunderbirdSource(), node => node.Text == "Projects");
            Assert.Equal(new[] { "Project kickoff.eml", "Project review.eml" }, Samples.Files(Path.Combine(destination, "Inbox", "Projects"), "*.eml").Select(Path.GetFileName));
            // Two EML files in the whole destination show that nothing besides Projects was
            // converted.
            Assert.Equal(2, Samples.Files(destination, "*.eml").Length);
        }
    }
}
