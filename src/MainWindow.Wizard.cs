/*
 * Runs a three-step Windows Forms wizard that loads mailbox files from a source folder, picks an
 * output format, and converts the checked items on a background thread. InitializeSettings reads
 * the connection and output options from the assembly's .config file. InitializeControls, which
 * depends on those settings for the IMAP row, fills the target list and shows step 1; Next
 * advances the shared step counter and builds the destination tree on reaching step 3.
 * BtnConvert_Click copies the chosen target's codes into fields and starts one worker thread,
 * which opens the shared PST, mbox, Notes or Office 365 output, calls ReadFolderStructure once per
 * checked item, and disposes those outputs in a finally block. The worker reaches the UI only
 * through Invoke or BeginInvoke helpers, and log and report appends are serialized on objFileLock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace PSTConverterWizard
{
    /// <summary>
    /// The wizard's own state and members: settings, steps, the conversion job and the helpers
    /// ReadFolderStructure calls.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Worker thread of the running job; while it is non-null BtnConvert_Click returns at once,
        /// and each worker sets it back to null when it ends.
        /// </summary>
        private Thread oDisplayFolders;
        /// <summary>
        /// Current wizard step, 1 to 3; BtnNext_Click raises it and HighlightProcessWord shows the
        /// matching page.
        /// </summary>
        private int count;
        /// <summary>
        /// Root node that DisplayGoogleFolderTree puts into tvDestination; it has to be set before
        /// that call.
        /// </summary>
        private TreeNode GoogleNode;
        private static RemoteCertificateValidationCallback certHandler;

        private string strmsgTitle;
        private string strSoftwareTitle;
        private string strTempPath;
        private string tempFilename;
        private string strSourceDirectory;
        private string strDestinationPath;
        /// <summary>
        /// Paths of the checked source items, replaced from the source tree on each Convert click.
        /// </summary>
        private List<string> srcMboxFiles = new List<string>();
        private string strInstallationPath;
        private string strFailedMessagesPath;
        private string strCurrentFolderName;
        private bool blStopProcess;
        private bool blSoftwareRegistered;
        private bool blWaterMark;
        private bool blSOGo;
        private bool blEnableLog;
        private bool blOrginazationMigration;
        /// <summary>
        /// Output code from the selected TargetFormat: 0 one PST, 4 one mbox for the run, 10 Notes,
        /// 11 and 24 Office 365, 12 one mbox per item, 21 IMAP upload, anything else a folder per
        /// item.
        /// </summary>
        private int iSavingType;
        /// <summary>
        /// Third column of the target table; for the IMAP row it is intImapAccountType.
        /// </summary>
        private int uploadProtocol;
        private int intImapAccountType;
        private int intImapLibrary;
        private string strHost_Target;
        private int intPort_Target;
        private string strUserId_Target;
        private string strPassword_Target;
        private string strOffice365Url;
        private string strOffice365UserId;
        private string strOffice365Password;
        private string strOffice365Domain;
        private string strOffice365Mailbox;
        private string strOffice365TenantId;
        private string strOffice365ClientId;
        private string strOffice365ClientSecret;
        private string strNotesDatabase;
        /// <summary>
        /// Byte limit that CheckPstSize compares with the length of the PST file being written.
        /// </summary>
        private long lngPstSplitSize;
        private Aspose.Email.Clients.Exchange.WebService.IEWSClient Client;
        private Aspose.Email.Storage.Pst.FolderInfo folderInfo_Target;
        private Aspose.Email.Storage.Pst.PersonalStorage pstStorage;
        /// <summary>
        /// Destination path plus source name without extension; the first PST is this plus ".pst",
        /// later ones get "_2", "_3" and so on before ".pst".
        /// </summary>
        private string strPstBaseFilename;
        private string strPstFilename;
        /// <summary>
        /// Number of the PST file being written, starting at 1 for each run.
        /// </summary>
        private int intPstFileNumber;
        /// <summary>
        /// Mbox writer shared with ReadFolderStructure: one for the whole run under output 4, a new
        /// one per item under output 12.
        /// </summary>
        private Aspose.Email.Storage.Mbox.MboxrdStorageWriter mboxWriter;
        private Domino.NotesSession notesSession;
        private Domino.NotesDatabase notesDatabase;
        /// <summary>
        /// Keys of the messages seen in this run, cleared on each Convert click and filled by
        /// funDuplicateCheckStatus.
        /// </summary>
        private readonly HashSet<string> lstMessagesSeen = new HashSet<string>();
        /// <summary>
        /// Serializes appends to the log and report files, which the worker thread and the UI
        /// thread both write.
        /// </summary>
        private readonly object objFileLock = new object();
        // Latin-1 (code page 28591), the encoding of the manual mbox splitter.
        private static readonly System.Text.Encoding encodingLatin1 = System.Text.Encoding.GetEncoding(28591);

        // Fields of the IMAP upload (MainWindow.ImapUpload.cs).
        private bool blAlternativeSeparator;
        private Aspose.Email.Clients.Exchange.ExchangeFolderInfo office365Folder_Target;
        private Chilkat.Imap chilkatImap_Target;
        private string strCurrentUploadFile;
        private bool blShowExtraNotice;
        private bool blCancelRequested;

        /// <summary>
        /// One entry of the target list: the output ReadFolderStructure writes and the protocol
        /// value that goes with it.
        /// </summary>
        private class TargetFormat
        {
            /// <summary>
            /// Resource key of the entry; it also supplies the text the list box shows.
            /// </summary>
            public string Key;
            public int SavingType;
            public int UploadProtocol;

            /// <summary>
            /// The list box displays items through ToString, so the translated name is what the
            /// user sees; BtnConvert_Click passes the same text to the log and the completion
            /// message.
            /// </summary>
            public override string ToString()
            {
                return A.GetTranslation(Key);
            }
        }

        /// <summary>
        /// Returns false if any setting is missing or can't be parsed; fields set before the
        /// failing key keep their new values.
        /// </summary>
        private bool InitializeSettings()
        {
            // Installation folder, the base of the log file, the report file and the default
            // failed-messages path.
            strInstallationPath = Path.GetDirectoryName(typeof(MainWindow).Assembly.Location);
            // The copy is not registered: the trial limits apply.
            blWaterMark = true;
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                // The mapped config file is the assembly path plus ".config", so "Wizard.exe"
                // reads "Wizard.exe.config".
                map.ExeConfigFilename = typeof(MainWindow).Assembly.Location + ".config";
                KeyValueConfigurationCollection settings = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings;
                // A missing key yields "", so string settings fall back to empty while the int,
                // long and bool parses below throw and make the method return false.
                Func<string, string> setting = key => settings[key] == null ? string.Empty : settings[key].Value;

                strSoftwareTitle = setting("SoftwareTitle");
                strmsgTitle = setting("MessageTitle");
                strHost_Target = setting("ImapHost");
                intPort_Target = int.Parse(setting("ImapPort"));
                strUserId_Target = setting("ImapUser");
                strPassword_Target = setting("ImapPassword");
                intImapAccountType = int.Parse(setting("ImapAccountType"));
                intImapLibrary = int.Parse(setting("ImapLibrary"));
                blSOGo = bool.Parse(setting("SOGo"));
                blEnableLog = bool.Parse(setting("EnableLog"));
                blAlternativeSeparator = bool.Parse(setting("AlternativeSeparator"));
                strFailedMessagesPath = setting("FailedMessagesPath");
                // An empty setting puts the failed messages in a "FailedMessages" folder below the
                // installation folder, joined by the L11 string.
                if (strFailedMessagesPath.Length == 0)
                    strFailedMessagesPath = strInstallationPath + A.GetTranslation("L11") + "FailedMessages";
                strOffice365Url = setting("Office365Url");
                strOffice365UserId = setting("Office365UserId");
                strOffice365Password = setting("Office365Password");
                strOffice365Domain = setting("Office365Domain");
                strOffice365Mailbox = setting("Office365Mailbox");
                strOffice365TenantId = setting("Office365TenantId");
                strOffice365ClientId = setting("Office365ClientId");
                strOffice365ClientSecret = setting("Office365ClientSecret");
                blOrginazationMigration = bool.Parse(setting("OrganizationMigration"));
                strNotesDatabase = setting("NotesDatabase");
                lngPstSplitSize = long.Parse(setting("PstSplitSize"));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void InitializeControls()
        {
            // Each row holds resource key, SavingType and UploadProtocol. Some rows share a
            // SavingType and differ only in protocol (EML and EML_SIEVE are both 2; HTML and MHTML
            // are both 3). The IMAP row reads intImapAccountType, so InitializeSettings must run
            // first.
            object[,] targets = {
                { "Target_PST", 0, 0 }, { "Target_MSG", 1, 1 }, { "Target_EML", 2, 2 }, { "Target_EML_SIEVE", 2, 3 },
                { "Target_HTML", 3, 3 }, { "Target_MHTML", 3, 7 }, { "Target_MBOX", 4, 4 }, { "Target_PDF", 5, 5 },
                { "Target_Attachments", 6, 6 }, { "Target_RTF", 7, 7 }, { "Target_DOC", 8, 8 }, { "Target_EML_Dated", 9, 9 },
                { "Target_Notes", 10, 10 }, { "Target_Office365", 11, 11 }, { "Target_MBOX_Folder", 12, 12 }, { "Target_SIEVE", 16, 16 },
                { "Target_Calendar", 17, 17 }, { "Target_Contacts", 18, 18 }, { "Target_Index", 19, 19 }, { "Target_TXT", 20, 20 },
                { "Target_IMAP", 21, intImapAccountType }, { "Target_OPIM", 22, 22 }, { "Target_Document", 23, 23 },
                { "Target_Office365_Retry", 24, 24 } };
            for (int i = 0; i < targets.GetLength(0); i++)
            {
                lstTarget.Items.Add(new TargetFormat { Key = (string)targets[i, 0], SavingType = (int)targets[i, 1], UploadProtocol = (int)targets[i, 2] });
            }
            // Preselects the first row, PST, so BtnConvert_Click finds a selected item from the
            // start.
            lstTarget.SelectedIndex = 0;

            // Destination tree images: 0 machine, 1 account, 2 folder.
            foreach (Color color in new[] { Color.SteelBlue, Color.SeaGreen, Color.Goldenrod })
            {
                // Each image is a 16x16 bitmap holding one filled rectangle; the order of the
                // colours fixes the image indexes named above.
                Bitmap image = new Bitmap(16, 16);
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.FillRectangle(new SolidBrush(color), 1, 3, 14, 11);
                }
                imgDestination.Images.Add(image);
            }

            // The wizard opens on step 1.
            count = 1;
            HighlightProcessWord(count);
        }

        /// <summary>
        /// Marks the label of the given wizard step and shows its page. Leaving the first step
        /// closes the wizard.
        /// </summary>
        private void HighlightProcessWord(int intStep)
        {
            // Only a step below 1 closes the form; every other value shows a page.
            if (intStep < 1)
            {
                Close();
                return;
            }
            Label[] stepLabels = { lblStep1, lblStep2, lblStep3 };
            Panel[] stepPages = { pnlSource, pnlTarget, pnlConvert };
            for (int i = 0; i < stepLabels.Length; i++)
            {
                bool blCurrent = (i + 1 == intStep);
                // A new Font is built from the label's current font, changing only its style.
                stepLabels[i].Font = new Font(stepLabels[i].Font, blCurrent ? FontStyle.Bold : FontStyle.Regular);
                stepLabels[i].ForeColor = blCurrent ? Color.RoyalBlue : Color.Gray;
                // The three panels share one location, so hiding every page except the current one
                // is what switches the visible step.
                stepPages[i].Visible = blCurrent;
            }
            // Next is disabled on the last step, so the button can't push count past 3.
            btnNext.Enabled = intStep < stepLabels.Length;
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            count = count + 1;
            // The destination tree is built only when step 3 is entered, before its page is shown.
            if (count == 3)
            {
                CreateGoogleFolderTree();
            }
            HighlightProcessWord(count);
        }

        private void DisplayGoogleFolderTree()
        {
            // Clearing first removes GoogleNode from the tree, so it can be added again without
            // already belonging to a tree.
            tvDestination.Nodes.Clear();
            tvDestination.Nodes.Add(GoogleNode);
            GoogleNode.Expand();
        }

        /// <summary>
        /// Loads the source folder into the source tree: one node per mailbox file and folder; the
        /// mailboxes of a Thunderbird "X.sbd" directory show as children of the mailbox X.
        /// </summary>
        private void BtnLoadSource_Click(object sender, EventArgs e)
        {
            // Trailing separators are trimmed, so "D:\Mail\" becomes "D:\Mail" and the substring
            // arithmetic in ConvertCheckedItems lines up with item paths.
            strSourceDirectory = txtSource.Text.Trim().TrimEnd('\\', '/');
            tvSource.Nodes.Clear();
            // A folder that doesn't exist leaves the tree empty.
            if (!Directory.Exists(strSourceDirectory))
                return;
            // The root node uses the full path as both key and text.
            TreeNode rootNode = tvSource.Nodes.Add(strSourceDirectory, strSourceDirectory);
            AddSourceNodes(rootNode.Nodes, strSourceDirectory);
            rootNode.Expand();
        }

        private void AddSourceNodes(TreeNodeCollection nodes, string strFolder)
        {
            // Suffix that marks a directory of child mailboxes belonging to the file of the same
            // name.
            string strSubfolderSuffix = A.GetTranslation("L22");
            string[] strDirectories = Directory.GetDirectories(strFolder);
            string[] strFiles = Directory.GetFiles(strFolder);
            // Case-insensitive ordinal sorting gives the tree the same order whatever order the
            // file system returns.
            Array.Sort(strDirectories, StringComparer.OrdinalIgnoreCase);
            Array.Sort(strFiles, StringComparer.OrdinalIgnoreCase);
            foreach (string strDirectory in strDirectories)
            {
                string strName = Path.GetFileName(strDirectory);
                // With suffix S, a directory "InboxS" beside a file "Inbox" is skipped here and
                // listed below the "Inbox" node in the file loop instead; without the matching
                // file it is shown as a plain folder.
                if (strName.EndsWith(strSubfolderSuffix) && File.Exists(strDirectory.Substring(0, strDirectory.Length - strSubfolderSuffix.Length)))
                    continue;
                // Recurses once per directory level, so tree depth follows the directory depth.
                AddSourceNodes(nodes.Add(strName, strName).Nodes, strDirectory);
            }
            foreach (string strFile in strFiles)
            {
                string strName = Path.GetFileName(strFile);
                TreeNode node = nodes.Add(strName, strName);
                // A file gains children only if a directory with its name plus the suffix exists.
                if (Directory.Exists(strFile + strSubfolderSuffix))
                    AddSourceNodes(node.Nodes, strFile + strSubfolderSuffix);
            }
        }

        /// <summary>
        /// Starts the job on the checked items: the IMAP upload through Open365BackupFile, every
        /// other target through ReadFolderStructure.
        /// </summary>
        private void BtnConvert_Click(object sender, EventArgs e)
        {
            // Allows one job at a time.
            if (oDisplayFolders != null)
                return;
            srcMboxFiles = GetCheckedFoldersList(tvSource.Nodes);
            // Nothing checked gives a warning, and no thread is started.
            if (srcMboxFiles.Count == 0)
            {
                MessageBox.Show(A.GetTranslation("Alert_NoSource"), strmsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            TargetFormat target = (TargetFormat)lstTarget.SelectedItem;
            iSavingType = target.SavingType;
            uploadProtocol = target.UploadProtocol;
            strDestinationPath = txtDestination.Text.Trim().TrimEnd('\\', '/');
            // Notes (10), Office 365 (11, 24) and IMAP (21) write elsewhere, so an empty
            // destination folder is refused only for the other outputs.
            bool blNeedsFolder = (iSavingType != 10) && (iSavingType != 11) && (iSavingType != 21) && (iSavingType != 24);
            if (blNeedsFolder && strDestinationPath.Length == 0)
            {
                MessageBox.Show(A.GetTranslation("Alert_NoDestination"), strmsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Base name of the temporary attachment files written during the run.
            tempFilename = strTempPath;
            // Clearing here limits duplicate detection to the current run.
            lstMessagesSeen.Clear();
            // Log_Started gets the source directory as {0} and the target's translated name as
            // {1}.
            WriteLogEntry(string.Format(A.GetTranslation("Log_Started"), strSourceDirectory, target));

            // The IMAP upload runs Open365BackupFile between the busy-state calls and clears the
            // thread field itself; every other target goes through ConvertCheckedItems.
            if (iSavingType == 21)
                oDisplayFolders = new Thread(() => { funSetBusyState(true); Open365BackupFile(); funSetBusyState(false); oDisplayFolders = null; });
            else
                oDisplayFolders = new Thread(() => ConvertCheckedItems(target.ToString()));
            oDisplayFolders.Start();
        }

        /// <summary>
        /// The file, PST, Lotus Notes and Office 365 targets: one ReadFolderStructure call per
        /// checked item, into the destination folder that mirrors its place below the source.
        /// </summary>
        private void ConvertCheckedItems(string strTargetName)
        {
            funSetBusyState(true);
            string strSeparator = A.GetTranslation("L11");
            int intItemsDone = 0;
            string strResult;
            try
            {
                // Last path segment of the source, so "D:\Mail\Archive" gives "Archive"; it names
                // the single PST or mbox file.
                string strSourceName = strSourceDirectory.Substring(strSourceDirectory.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                // Only the single-file outputs create the destination root here; the per-item
                // outputs create each item's folder, parents included, in the loop below.
                if ((iSavingType == 0) || (iSavingType == 4))
                    Directory.CreateDirectory(strDestinationPath);
                if (iSavingType == 0)
                {
                    intPstFileNumber = 1;
                    strPstBaseFilename = strDestinationPath + strSeparator + strSourceName;
                    strPstFilename = strPstBaseFilename + ".pst";
                    // Opens the first PST of the run, which later CheckPstSize calls may roll over
                    // to numbered files.
                    pstStorage = Aspose.Email.Storage.Pst.PersonalStorage.Create(strPstFilename, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                }
                else if (iSavingType == 4)
                {
                    mboxWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(strDestinationPath + strSeparator + strSourceName + ".mbox", false);
                }
                else if (iSavingType == 10)
                {
                    notesSession = new Domino.NotesSession();
                    notesSession.Initialize(string.Empty);
                    notesDatabase = notesSession.GetDatabase(string.Empty, strNotesDatabase, true);
                }
                else if ((iSavingType == 11) || (iSavingType == 24))
                {
                    // One client is connected for the whole run and kept in Client, which the
                    // per-item folder lookups use.
                    funConnectOffice365(blOrginazationMigration, strOffice365Url, strOffice365UserId, strOffice365Password, strOffice365Domain, strOffice365Mailbox);
                }

                foreach (string strItem in srcMboxFiles)
                {
                    if (blSoftwareRegistered == true)
                        break;
                    // Item name without its directory, which names the PST or Office 365 folder.
                    string strItemName = strItem.Substring(strItem.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    string folderPath = strDestinationPath;
                    // An item below the source keeps its relative path: with source "D:\Mail" and
                    // item "D:\Mail\Work\Inbox", folderPath becomes the destination plus "Work"
                    // and "Inbox" joined by the L11 string. Removing the L22 suffix before a
                    // separator puts child mailboxes into the folder named after their parent. The
                    // source root itself maps to the destination folder.
                    if (strItem.Length > strSourceDirectory.Length)
                        folderPath = folderPath + strSeparator + strItem.Substring(strSourceDirectory.Length + 1).Replace(A.GetTranslation("L22") + strSeparator, strSeparator);

                    Aspose.Email.Storage.Pst.FolderInfo folderInfo = null;
                    Aspose.Email.Clients.Exchange.ExchangeFolderInfo office365Folder = null;
                    if (iSavingType == 0)
                    {
                        // Each item becomes a direct subfolder of the PST root named by its item
                        // name alone, so the source nesting is not kept in the PST.
                        folderInfo = pstStorage.RootFolder.AddSubFolder(strItemName);
                    }
                    else if ((iSavingType == 11) || (iSavingType == 24))
                    {
                        // The folder is found or created at the mailbox root, and its Uri replaces
                        // folderPath as the address ReadFolderStructure writes to.
                        office365Folder = funGetOffice365Folder(strItemName);
                        folderPath = office365Folder.Uri;
                    }
                    else if (iSavingType != 10)
                    {
                        Directory.CreateDirectory(folderPath);
                        // Output 12 opens one mbox file per item, named folderPath plus ".mbox",
                        // beside the folder just created.
                        if (iSavingType == 12)
                            mboxWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(folderPath + ".mbox", false);
                    }

                    ReadFolderStructure(iSavingType, folderInfo, folderPath, strItem, strItemName, office365Folder, null, null, null);
                    intItemsDone++;
                }
                // Msg_Completed gets the number of items done as {0} and the target name as {1}.
                strResult = string.Format(A.GetTranslation("Msg_Completed"), intItemsDone, strTargetName);
            }
            catch (Exception exp)
            {
                // Any exception ends the loop and its message becomes the result; items finished
                // before it stay written.
                strResult = exp.Message;
            }
            finally
            {
                // The shared outputs are disposed and nulled even after a failure, so the next run
                // starts without stale writers or clients.
                if (mboxWriter != null)
                {
                    mboxWriter.Dispose();
                    mboxWriter = null;
                }
                if (pstStorage != null)
                {
                    pstStorage.Dispose();
                    pstStorage = null;
                }
                if (Client != null)
                {
                    Client.Dispose();
                    Client = null;
                }
            }
            WriteLogEntry(strResult);
            funSetBusyState(false);
            // Cleared before the result box, so a new job can start while the box is still open.
            oDisplayFolders = null;
            // Called from the worker thread; TopMostMessageBox moves the box onto the window's
            // thread while the window exists.
            TopMostMessageBox.Show(strResult, strSoftwareTitle);
        }

        private bool IsValidFolder(string strFile)
        {
            // A mailbox starts with an mbox "From " line, a message file with a mail header.
            using (StreamReader reader = new StreamReader(strFile))
            {
                string strLine;
                // Skips leading blank lines; an empty or all-blank file ends with strLine null and
                // gives false.
                while (((strLine = reader.ReadLine()) != null) && (strLine.Trim().Length == 0))
                {
                }
                // "From " must open the line with exact case, while header names match in any
                // case: "Received: by host" gives true, "Hello" gives false.
                return (strLine != null) && ((strLine.IndexOf("From ") == 0) || Regex.IsMatch(strLine, @"^(Return-Path|Received|Delivered-To|From|Sender|Reply-To|To|Cc|Date|Subject|Message-ID|MIME-Version|Content-Type|X-[A-Za-z0-9-]+):", RegexOptions.IgnoreCase));
            }
        }

        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Closes the window from the worker thread and returns once it is closed, so the caller
        /// can still show its result boxes without racing the closing window.
        /// </summary>
        private void KillEntireApplication()
        {
            try
            {
                // Invoke blocks until Close has run on the UI thread; any exception, such as when
                // the window is already gone, is swallowed.
                Invoke(new MethodInvoker(Close));
            }
            catch
            {
            }
        }

        private void WriteLogEntry(string strLogText)
        {
            lock (objFileLock)
            {
                // AppendAllText creates the file when it is missing; the lock keeps lines from two
                // threads from interleaving.
                File.AppendAllText(strInstallationPath + A.GetTranslation("L11") + "PSTConverterWizard.log", strLogText + Environment.NewLine);
            }
        }

        private void func_Report_NameCheck(string strReportLine)
        {
            lock (objFileLock)
            {
                // Report lines go to MigrationReport.txt in the installation folder, under the
                // same lock as the log.
                File.AppendAllText(strInstallationPath + A.GetTranslation("L11") + "MigrationReport.txt", strReportLine + Environment.NewLine);
            }
        }

        private void func_Monitor(int intCount)
        {
            // The text is built on the calling thread, so the label shows the folder name as it
            // was when this was called.
            string strText = strCurrentFolderName + " - " + intCount.ToString();
            try
            {
                // BeginInvoke doesn't wait for the label update; a failure when the window is gone
                // is swallowed so the job keeps running.
                BeginInvoke(new MethodInvoker(() => lblProgress.Text = strText));
            }
            catch
            {
            }
        }

        private void funSetBusyState(bool blBusy)
        {
            try
            {
                // Marquee while busy, and Convert is disabled for the same span, matching the
                // oDisplayFolders check.
                BeginInvoke(new MethodInvoker(() =>
                {
                    prgBusy.Style = blBusy ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
                    btnConvert.Enabled = !blBusy;
                    UseWaitCursor = blBusy;
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// File-name stem from the subject: no separators or characters a file name can't hold;
        /// the message counter when there is no subject left.
        /// </summary>
        private string funTempSubjectName(Aspose.Email.Mapi.MapiMessage mapiMessage, Aspose.Email.MailMessage message, int intCounter)
        {
            // The MailMessage subject is preferred; the MAPI subject is used only when it is null.
            string strSubject = message.Subject ?? mapiMessage.Subject ?? string.Empty;
            // Backslash, slash, colon, * ? " < > |, and control characters each become "_", then
            // spaces and dots are trimmed from both ends: "Re: Q1/Q2?" gives "Re_ Q1_Q2_".
            strSubject = Regex.Replace(strSubject, "[\\\\/:*?\"<>|\\x00-\\x1f]", "_").Trim().Trim('.');
            // Capped at 60 characters, trimmed again in case the cut leaves a trailing space.
            if (strSubject.Length > 60)
                strSubject = strSubject.Substring(0, 60).Trim();
            // A subject of only dots or spaces trims to nothing, so message 17 would be named
            // "17".
            return strSubject.Length > 0 ? strSubject : intCounter.ToString();
        }

        /// <summary>
        /// IMAP folder names may not hold the LIST wildcards, quotes or a backslash: a name with
        /// any of them gets a cleaned replacement; "" when the name is fine.
        /// </summary>
        private string funGetStringAfterBlackList(ref string strFolderName)
        {
            // The caller's variable is trimmed even when the name is fine, so it sees the trimmed
            // name either way.
            strFolderName = strFolderName.Trim();
            string strCleaned = Regex.Replace(strFolderName, "[%*\"\\\\]", "_");
            // "50% off" returns "50_ off"; "Inbox" returns "", which tells the caller no change is
            // needed.
            return strCleaned == strFolderName ? string.Empty : strCleaned;
        }

        /// <summary>
        /// An IMAP folder name without the number after its last space ("Sent Items 12" becomes
        /// "Sent Items"); a name with no such number comes back unchanged.
        /// </summary>
        private static string funRemoveTrailingNumber(string strFolderName)
        {
            int intLastSpace = strFolderName.LastIndexOf(" ");
            // int.TryParse accepts a sign but no decimals: "Box -3" gives "Box", "Rate 1.5" and
            // "Inbox " stay unchanged.
            if ((intLastSpace != -1) && int.TryParse(strFolderName.Substring(intLastSpace + 1), out _))
                return strFolderName.Substring(0, intLastSpace);
            return strFolderName;
        }

        /// <summary>
        /// Removes the characters a file name can't hold from an attachment name, in place.
        /// </summary>
        private string funModifyAttachmentName(ref string strAttachmentName)
        {
            // Unlike funTempSubjectName this removes the characters instead of replacing them and
            // keeps slashes and backslashes; null becomes "".
            strAttachmentName = Regex.Replace(strAttachmentName ?? string.Empty, "[:*?\"<>|\\x00-\\x1f]", string.Empty).Trim();
            return strAttachmentName;
        }

        /// <summary>
        /// False for a message already seen in this run (same sender, date and subject).
        /// </summary>
        private bool funDuplicateCheckStatus(Aspose.Email.Mapi.MapiMessage mapiMessage, string strFrom, DateTime dtDate)
        {
            // HashSet.Add returns false when the key is present. The key joins sender, round-trip
            // date text and MAPI subject with "|", so two messages that differ only in body or
            // recipients count as duplicates.
            return lstMessagesSeen.Add(strFrom + "|" + dtDate.ToString("o") + "|" + mapiMessage.Subject);
        }

        /// <summary>
        /// One line of the message index, in the columns of cls_Variables.strFileMessagesInfo_Header.
        /// </summary>
        private string funMessageRecord(Aspose.Email.Mapi.MapiMessage mapiMessage, Aspose.Email.MailMessage message, string folderPath)
        {
            // Columns in order: date, sender, To, CC, subject, attachment count, folder path.
            string[] strFields = { message.Date.ToString("yyyy-MM-dd HH:mm:ss"), Convert.ToString(message.From), message.To.ToString(), message.CC.ToString(), message.Subject, mapiMessage.Attachments.Count.ToString(), folderPath };
            for (int i = 0; i < strFields.Length; i++)
                strFields[i] = Regex.Replace(strFields[i] ?? string.Empty, "[\t\r\n]+", " ");
            return string.Join("\t", strFields);
        }

        /// <summary>
        /// Output 23: the message as an HTML document with its header block, the attachments
        /// saved in the folder's Attachments folder and linked from it.
        /// </summary>
        private void funSaveMessageAsDocument(Aspose.Email.MailMessage message, Aspose.Email.Mapi.MapiMessage mapiMessage, string strTargetFilename, string folderPath)
        {
            // The HTML body is saved first and read back at the end to have the header block
            // placed before it.
            message.Save(strTargetFilename, Aspose.Email.SaveOptions.DefaultHtml);
            string strAttachmentsFolder = folderPath + A.GetTranslation("L11") + "Attachments";
            string strAttachments = string.Empty;
            foreach (Aspose.Email.Mapi.MapiAttachment attachment in mapiMessage.Attachments)
            {
                string fileName = funAttachmentFileName(attachment.LongFileName ?? attachment.DisplayName ?? attachment.FileName);
                // An attachment with no usable name is skipped, and no link is written for it.
                if (string.IsNullOrEmpty(fileName))
                    continue;
                // The Attachments folder is created only once an attachment with a name exists.
                Directory.CreateDirectory(strAttachmentsFolder);
                if (File.Exists(strAttachmentsFolder + A.GetTranslation("L11") + fileName))
                    fileName = Path.GetFileNameWithoutExtension(strTargetFilename) + "_" + fileName;
                attachment.Save(strAttachmentsFolder + A.GetTranslation("L11") + fileName);
                // The link is relative, so it resolves only when the document sits beside the
                // Attachments folder.
                strAttachments = strAttachments + "<a href='Attachments/" + fileName + "'>" + WebUtility.HtmlEncode(fileName) + "</a><br>";
            }
            string strHeader = "<div style=\"font-family:Arial\">"
                + "Date: " + WebUtility.HtmlEncode(message.Date.ToString()) + "<br>"
                + "From: " + WebUtility.HtmlEncode(Convert.ToString(message.From)) + "<br>"
                + "To: " + WebUtility.HtmlEncode(message.To.ToString()) + "<br>"
                + (message.CC.Count > 0 ? "CC: " + WebUtility.HtmlEncode(message.CC.ToString()) + "<br>" : string.Empty)
                + "Subject: " + WebUtility.HtmlEncode(message.Subject) + "<br>"
                + (strAttachments.Length > 0 ? "Attachments: " + strAttachments : string.Empty)
                + "</div><hr>\r\n";
            // The whole file is written again as UTF-8 with the header block before the saved
            // HTML.
            File.WriteAllText(strTargetFilename, strHeader + File.ReadAllText(strTargetFilename), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// With chk_SplitPST: when the PST being written has passed the size limit, starts the
        /// next PST file and hands back the same folder in it.
        /// </summary>
        private void CheckPstSize(ref Aspose.Email.Storage.Pst.FolderInfo folderInfo, string strTreePath, string strCurrentFolder)
        {
            // Below the limit nothing changes; for example, with a limit of 2,000,000,000 bytes,
            // the first write that leaves the file at or over that size starts the next file.
            if (new FileInfo(strPstFilename).Length < lngPstSplitSize)
                return;
            // The current PST is closed before the next one opens, so its folderInfo is no longer
            // usable, which is why the folder is handed back by ref.
            pstStorage.Dispose();
            intPstFileNumber++;
            // The base name gets the file number: the second file is base name plus "_2.pst".
            strPstFilename = strPstBaseFilename + "_" + intPstFileNumber.ToString() + ".pst";
            pstStorage = Aspose.Email.Storage.Pst.PersonalStorage.Create(strPstFilename, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
            // Only the current folder is created again in the new file, as a top-level folder with
            // the same name.
            folderInfo = pstStorage.RootFolder.AddSubFolder(strCurrentFolder);
            func_Report_NameCheck("New PST file - " + strPstFilename + " - " + strTreePath);
        }

        private void funConnectOffice365(bool blOrganization, string strUrl, string strUserId, string strPassword, string strDomain, string strMailbox)
        {
            // An organisation migration writes into the mailbox named in the settings, otherwise
            // into the user's own.
            Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(strUrl, blOrganization ? strMailbox : strUserId, strPassword, strDomain);
        }

        private Aspose.Email.Clients.Exchange.ExchangeFolderInfo funGetOffice365Folder(string strFolderName)
        {
            Aspose.Email.Clients.Exchange.ExchangeFolderInfo folder;
            // Folders are looked up and created at the mailbox root only, so Office 365 folders
            // end up side by side, like the PST ones.
            if (!Client.FolderExists(Client.MailboxInfo.RootUri, strFolderName, out folder))
                folder = Client.CreateFolder(Client.MailboxInfo.RootUri, strFolderName);
            return folder;
        }

        /// <summary>
        /// Builds the Office 365 client again and finds the target folder again.
        /// </summary>
        private void funReconnectOffice365(int iSavingType, bool blOrganization, ref Aspose.Email.Clients.Exchange.ExchangeFolderInfo folder, string strUrl, string strUserId, string strPassword, string strDomain, string strMailbox, string strTenantId, string strClientId, string strClientSecret)
        {
            try
            {
                // The old client may already be broken, so any failure while disposing it is
                // ignored.
                Client.Dispose();
            }
            catch
            {
            }
            funConnectOffice365(blOrganization, strUrl, strUserId, strPassword, strDomain, strMailbox);
            // The folder is found again by its display name, under the new client.
            folder = funGetOffice365Folder(folder.DisplayName);
        }

        /// <summary>
        /// Office 365 takes no message of 30 MiB or more: each attachment goes on its own, in a
        /// message of its own, into the target folder before the stripped message.
        /// </summary>
        private void funAttachInboundEmails_MSG(Aspose.Email.Mapi.MapiMessage mapiMessage, string strSubject, string folderPath)
        {
            foreach (Aspose.Email.Mapi.MapiAttachment attachment in mapiMessage.Attachments)
            {
                string fileName = funAttachmentFileName(attachment.LongFileName ?? attachment.DisplayName ?? attachment.FileName);
                if (string.IsNullOrEmpty(fileName))
                    continue;
                // Each attachment is written to a temporary file whose name is built from
                // tempFilename, "_ATTACH_" and the attachment name.
                string strAttachmentFilename = tempFilename + "_ATTACH_" + fileName;
                attachment.Save(strAttachmentFilename);
                using (Aspose.Email.MailMessage attachmentMessage = new Aspose.Email.MailMessage())
                {
                    attachmentMessage.Subject = strSubject + " - " + fileName;
                    attachmentMessage.Attachments.Add(new Aspose.Email.Attachment(strAttachmentFilename));
                    // The message goes to the folder address in folderPath through the shared
                    // Client.
                    Client.AppendMessage(folderPath, attachmentMessage);
                }
                // The temporary file is deleted once the message built on it has been disposed.
                File.Delete(strAttachmentFilename);
            }
        }

        /// <summary>
        /// A message box that stays on top of every window and can be shown from the worker
        /// thread, which has no owner form.
        /// </summary>
        public static class TopMostMessageBox
        {
            public static DialogResult Show(string strText, string strCaption)
            {
                // Defaults to an OK button.
                return Show(strText, strCaption, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string strText, string strCaption, MessageBoxButtons buttons)
            {
                // While the window is open the box shows on its thread: under Mono, two threads
                // painting at once can corrupt the native heap.
                Form mainWindow = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                if ((mainWindow != null) && mainWindow.InvokeRequired)
                {
                    try
                    {
                        // The recursive call runs on the UI thread, where InvokeRequired is false,
                        // so it shows the box there and returns the result through Invoke.
                        return (DialogResult)mainWindow.Invoke(new Func<DialogResult>(() => Show(strText, strCaption, buttons)));
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                using (Form topMostOwner = new Form())
                {
                    topMostOwner.TopMost = true;
                    topMostOwner.ShowInTaskbar = false;
                    topMostOwner.StartPosition = FormStartPosition.Manual;
                    // The owner sits off-screen at 1x1 pixel, so only the box can be seen; because
                    // the owner is TopMost, the box opens above other windows.
                    topMostOwner.Location = new Point(-2000, -2000);
                    topMostOwner.Size = new Size(1, 1);
                    topMostOwner.Show();
                    // Returns the button the user pressed; the owner form is disposed when the
                    // using block ends.
                    return MessageBox.Show(topMostOwner, strText, strCaption, buttons);
                }
            }
        }
    }
}
