/*
 * Walks a mail store, which is a folder tree with .sbd subfolders, a *.mbox directory or a single
 * file, and writes every message it finds to the output chosen by iSavingType. The outputs are
 * PST, MSG, EML, MHTML or HTML, PDF, RTF, DOC, TXT, MBOX, SIEVE, vCalendar or vCard files, a
 * message list, a Notes database, an Exchange folder through Client, or an IMAP server.
 * ReadFolderStructure first builds a list of files. It then reads each file in one of three ways:
 * with MboxrdStorageReader, by cutting it at "From " lines into numbered temporary files, or as a
 * single message whose attachments can be rebuilt from a nearby Attachments folder. For IMAP
 * output it creates the target folder path on the server before uploading that file's messages.
 * Form fields carry shared state across files: tempFilename for scratch files, mboxWriter,
 * folderInfo_Target, and the stop flags blStopProcess, blSoftwareRegistered and blWaterMark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {

        /// <summary>
        /// Reads strTreePath and writes each message to the target chosen by iSavingType.
        /// folderInfo_Write is the PST folder for type 0. folderPath is an output directory for
        /// file types and a '/'-separated folder path for IMAP type 21, and type 21 rebuilds it.
        /// strCurrentFolder goes to CheckPstSize and to the Notes folder. parentOffice365Folder is
        /// the append target for types 11 and 24. Of the three IMAP clients, chk_Office365 and
        /// intImapLibrary pick the one used. Nothing is returned: results show as files, server
        /// items and report lines from func_Report_NameCheck.
        /// </summary>
        public void ReadFolderStructure(int iSavingType, Aspose.Email.Storage.Pst.FolderInfo folderInfo_Write, string folderPath, string strTreePath, string strCurrentFolder, Aspose.Email.Clients.Exchange.ExchangeFolderInfo parentOffice365Folder, Aspose.Email.Clients.Imap.ImapClient clientImapTarget, Chilkat.Imap clientImapTargetChilkat, MailBee.ImapMail.Imap clientImapTargetMailBee)
        {
            // Any exception not caught further in ends the whole call quietly, including one
            // thrown while listing the source tree. Errors inside a single file are caught by the
            // try in the file loop, so one unreadable file does not stop the others.
            try    // Loops Through All Subfolders of Mbox...
            {
                string tempInput;
                // tempInput starts at the source path and is later moved to each subdirectory
                // being expanded, so the fallback further down rereads the source path from
                // strTreePath.
                tempInput = strTreePath;

                // Throws for a path that does not exist, which ends the call through the outer
                // catch. The test below reads the text of the flags, so a directory that also
                // carries other flags, such as "ReadOnly, Directory", is still treated as a
                // directory.
                System.IO.FileAttributes attr = System.IO.File.GetAttributes(tempInput);
                // Holds the full paths of the files to read, in the order they will be processed.
                // Directories themselves are never added, only the files found under them or the
                // single source file.
                List<string> strSubDirList = new List<string>();
                // Counts messages across every file of this call, not per file. It names temporary
                // files, feeds func_Monitor, drives the split-PST check and caps output at 25
                // messages when blWaterMark is set.
                int intFolderMonitor = 0;
                //detect whether its a directory or file
                if ((attr.ToString().IndexOf("Directory") != -1) || (attr == FileAttributes.Directory))
                {
                    // A directory whose name ends in .mbox is read as it is. Any other directory
                    // must hold at least one top-level entry ending in .sbd. Without one, the call
                    // returns with nothing written and no report line.
                    if (tempInput.ToLower().EndsWith(".mbox") == false)
                    {
                        // Becomes true at the first top-level entry ending in .sbd; the scan stops
                        // there.
                        bool blDirectoryFound;
                        blDirectoryFound = false;

                        string[] strFileList;
                        // Both files and directories are returned, so either a subfolder or a file
                        // named *.sbd passes the test.
                        strFileList = Directory.GetFileSystemEntries(tempInput, "*", SearchOption.TopDirectoryOnly);
                        foreach (string strIndex_File in strFileList)
                        {
                            // Stopping here before any .sbd entry was seen leaves blDirectoryFound
                            // false, so a stop request during this scan also ends the call at the
                            // check below.
                            if (blStopProcess == true)
                            {
                                break;
                            }
                            if (strIndex_File.ToLower().EndsWith(".sbd") == true)
                            {
                                blDirectoryFound = true;
                                break;
                            }
                        }

                        // No .sbd entry means the directory is not treated as a mail store at all;
                        // nothing is reported.
                        if (blDirectoryFound == false)
                        {
                            return;
                        }
                    }

                    string[] strSubDirectoryList;
                    // Each top-level subdirectory not ending in .mbox is expanded into every file
                    // below it at any depth. Example: Root\Inbox.sbd\Work\msgs is added, while
                    // Root\Old.mbox is skipped at this level. A *.mbox directory deeper down is
                    // still walked, because the search below is recursive.
                    strSubDirectoryList = Directory.GetDirectories(tempInput, "*", SearchOption.TopDirectoryOnly);
                    foreach (string strIndex_Sub in strSubDirectoryList)
                    {
                        if (blStopProcess == true)
                        {
                            break;
                        }
                        if (strIndex_Sub.ToLower().EndsWith(".mbox") == false)
                        {
                            tempInput = strIndex_Sub;

                            string[] strAllFilesFolders = Directory.GetFiles(tempInput, "*", SearchOption.AllDirectories);
                            for (int forCounter = 0; forCounter < strAllFilesFolders.Length; forCounter++)
                            {
                                // The @ test runs on the whole lowercased path. A directory with @
                                // in its name therefore drops every file beneath it, not just
                                // files whose own names contain @.
                                if (strAllFilesFolders[forCounter].ToLower().IndexOf("@") == -1)
                                {
                                    strSubDirList.Add(strAllFilesFolders[forCounter]);
                                }
                            }
                        }
                    }

                    // Used when the subdirectories gave no files, for example a *.mbox directory
                    // whose subfolders are empty or all end in .mbox. The source directory's own
                    // top-level files are then read instead, with the same @ filter.
                    if (strSubDirList.Count == 0)
                    {
                        tempInput = strTreePath;
                        string[] strAllFilesFolders = Directory.GetFiles(tempInput, "*", SearchOption.TopDirectoryOnly);
                        for (int forCounter = 0; forCounter < strAllFilesFolders.Length; forCounter++)
                        {
                            if (strAllFilesFolders[forCounter].ToLower().IndexOf("@") == -1)
                            {
                                strSubDirList.Add(strAllFilesFolders[forCounter]);
                            }
                        }
                    }
                    intFolderMonitor = 0;
                }
                else
                {
                    // A plain file is the only entry. It is classified by its extension later,
                    // like any file found in a tree.
                    strSubDirList.Add(strTreePath);
                }

                // folderInfo_Target is set to the PST folder passed in before any message is
                // written. The PST branch itself writes through folderInfo_Write, which
                // CheckPstSize can replace.
                folderInfo_Target = folderInfo_Write;
                // Counts messages written successfully. It is reset only when an entry ends in
                // .sbd, .rez or .sav, so otherwise the per-entry report lines show a running
                // total: files A with 5 and B with 3 written messages report 5 and then 8.
                int intMessageMigratedCounter = 0;

                bool blFolderExact;
                // True means the current entry is read as an mbox container; false means it is one
                // message. After the loop, its last value chooses which closing report and
                // MBOX-writer cleanup run.
                blFolderExact = true;
                // One pass per collected file. Each file gets its own readers, which are closed at
                // the bottom of the pass.
                for (int forCounter = 0; forCounter < strSubDirList.Count; forCounter++)
                {
                    try
                    {
                        // blSoftwareRegistered is set true by an Abort answer or by a source that
                        // cannot be opened. Seeing it here skips every remaining entry.
                        if (blSoftwareRegistered == true)
                        {
                            break;
                        }

                        // With blWaterMark set, no new entry is started once 25 messages have been
                        // processed; the message loop applies the same cap inside an entry.
                        if ((blWaterMark == true) && (intFolderMonitor >= 25))
                        {
                            break;
                        }
                        // The strTreePath parameter is reused for the current entry, so after the
                        // loop it holds the last entry, which the final report uses.
                        strTreePath = strSubDirList[forCounter];

                        // File Folders...
                        blFolderExact = true;

                        // The extension decides how an entry is read. .migrated-eml, .dat and .log
                        // are single messages. .sbd, .rez and .sav are containers and reset the
                        // message counter. .ics and .partial.emlx are skipped. Any other name,
                        // including one with no extension such as Inbox, is tried as an mbox
                        // container. ToLower makes the match case-insensitive.
                        if (strTreePath.ToLower().EndsWith(".migrated-eml") == true)
                        {
                            blFolderExact = false;
                        }
                        else if ((strTreePath.ToLower().EndsWith(".sbd") == true) || (strTreePath.ToLower().EndsWith(".rez") == true) || (strTreePath.ToLower().EndsWith(".sav") == true) || (strTreePath.ToLower().StartsWith(".sbd") == true))
                        {
                            blFolderExact = true;
                            intMessageMigratedCounter = 0;
                        }
                        else if ((strTreePath.ToLower().EndsWith(".dat") == true) || (strTreePath.ToLower().EndsWith(".log") == true))
                        {
                            blFolderExact = false;
                        }
                        else if ((strTreePath.ToLower().EndsWith(".ics") == true) || (strTreePath.ToLower().EndsWith(".partial.emlx") == true))
                        {
                            // continue leaves the entry before any reader is opened, so it gets no
                            // cleanup and no report line.
                            continue;      // Skip Resource Files...
                        }

                        // Set when any of the message's own attachment names matches a file in the
                        // Attachments folder. Only then is the rebuilt message saved and its cid
                        // links rewritten.
                        bool blAttachmentFound = false;
                        string strTempEmlFilename = string.Empty;
                        // The readers are declared per entry so the cleanup after the message loop
                        // can close whichever of them were opened.
                        FileStream fileReader = null;
                        BinaryReader binReader = null;
                        Aspose.Email.Storage.Mbox.MboxrdStorageReader mboxrReader = null;
                        // A per-entry copy. funReconnectOffice365 may replace it through ref after
                        // an authorization failure, and the next entry starts again from the
                        // parameter.
                        Aspose.Email.Clients.Exchange.ExchangeFolderInfo parentFolderCurrent = parentOffice365Folder;

                        // Finds the last path segment for the display name. A path with no
                        // backslash leaves strCurrentFolderName at its previous value.
                        int intSeparatorIndex = strTreePath.LastIndexOf('\\');

                        string strFolderName = string.Empty;

                        if (intSeparatorIndex != -1)
                        {
                            string strFolderNameTemp = strTreePath.Substring(intSeparatorIndex + 1);
                            strFolderName = strFolderNameTemp;
                            // Names over 40 characters keep their last 40 and get a "..." prefix.
                            // Example: a 50-character name loses its first 10 characters and ends
                            // up 43 characters long.
                            if (strFolderName.Length > 40)
                            {
                                strFolderName = strFolderName.Remove(0, strFolderName.Length - 40);
                                strFolderName = "..." + strFolderName;
                            }

                            // strCurrentFolderName is a form field, so the shortened name stays
                            // visible to other code on the form while this entry is processed.
                            strCurrentFolderName = strFolderName;
                        }

                        // mailMessage is the message about to be written. It stays null when
                        // nothing can be read, and then the message loop below does not run.
                        Aspose.Email.MailMessage mailMessage = null;
                        string tempLineReadData = string.Empty, strMessageFullContent = string.Empty;

                        // tempFilename serves both as a directory (tempFilename, a backslash and
                        // the counter) and as a file-name prefix (tempFilename followed by
                        // "_TEMP_" and so on). Scratch files are therefore written both inside
                        // that path and next to it.
                        string tempMessageFilename = tempFilename;
                        // True when mailMessage came from a temporary file cut by hand.
                        // streamReader is then still open partway through the source, and the next
                        // message must be cut from it rather than read from mboxrReader.
                        bool blMessageRead = false;
                        StreamReader streamReader = null;
                        // Holds the current temporary message file open. When the next message is
                        // cut, it is closed and the file is deleted.
                        FileStream tempMboxFileStream = null;
                        // Container entries still have blFolderExact true here. Single-message
                        // entries go straight to the else branch.
                        if (blFolderExact == true)
                        {
                            try
                            {
                                // The three readers share fileReader, so they are released
                                // together. A FileStream opened this way lets others only read, so
                                // a file another program holds open for writing fails to open
                                // here.
                                fileReader = new FileStream(strTreePath, FileMode.Open, FileAccess.Read);
                                binReader = new BinaryReader(fileReader);
                                mboxrReader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileReader, false);
                            }
                            catch (Exception e)
                            {
                                // A source that cannot be opened stops the run:
                                // blSoftwareRegistered is set, the exception text is shown, and
                                // the method returns at once without writing any report line.
                                blSoftwareRegistered = true;

                                TopMostMessageBox.Show(e.Message, strSoftwareTitle);
                                return;
                            }

                            // Stays 0 if counting throws. A count of 0 or 1 selects the
                            // hand-cutting path below.
                            int tempMessageCount = 0;
                            try
                            {
                                // Any failure leaves the count at 0 or mailMessage null, and
                                // either one selects hand cutting below.
                                tempMessageCount = mboxrReader.GetTotalItemsCount();
                                mailMessage = mboxrReader.ReadNextMessage();
                            }
                            catch
                            {
                            }
                            // A count of 0 or 1, or a failed first read, switches to hand cutting,
                            // so even an mbox the reader sees as holding one message is cut by
                            // hand.
                            if ((tempMessageCount <= 1) || (mailMessage == null))
                            {
                                tempMessageCount = 0;
                                try
                                {
                                    // The reader and the source stream are released because the
                                    // same file is reopened as text just below.
                                    mboxrReader.Dispose();
                                    binReader.Close();
                                    fileReader.Close();
                                    fileReader = null;
                                }
                                catch
                                {
                                }

                                // Manual mbox splitting. A line starting with "From " or "From-"
                                // starts a new message. The text gathered before it is written to
                                // a numbered temporary file and parsed as a single message.
                                // Latin-1 reads and writes every byte unchanged, whatever the
                                // message's charset.
                                streamReader = new StreamReader(strTreePath, encodingLatin1);
                                if (streamReader != null)
                                {
                                    tempLineReadData = string.Empty;
                                    strMessageFullContent = string.Empty;

                                    tempMessageFilename = tempFilename;
                                    // The first cut goes to a file named by the current counter
                                    // inside tempFilename. Example: with tempFilename C:\T\W and
                                    // intFolderMonitor 7 the file is C:\T\W\7. The directory has
                                    // to exist for the write to succeed.
                                    tempMessageFilename = tempMessageFilename + "\\" + intFolderMonitor.ToString();
                                    // First pass: lines are gathered until a second separator
                                    // line. The first separator meets an empty buffer and is
                                    // simply kept as the first line, so the buffer holds one whole
                                    // message including its own From line.
                                    while ((tempLineReadData = streamReader.ReadLine()) != null)
                                    {
                                        // IndexOf(...) == 0 means the line starts with that text.
                                        // A body line that begins with "From " and is not quoted
                                        // also starts a new message here.
                                        if ((tempLineReadData.IndexOf("From ") == 0) || (tempLineReadData.IndexOf("From-") == 0))
                                        {
                                            // A separator only closes a message once something has
                                            // been gathered; the very first one falls through and
                                            // is appended below.
                                            if (strMessageFullContent.Length > 0)
                                            {
                                                try
                                                {
                                                    // The buffer is written before it is replaced. The
                                                    // separator just read becomes the start of the next
                                                    // message and is carried into the continuation loop
                                                    // further down.
                                                    System.IO.File.WriteAllBytes(tempMessageFilename, encodingLatin1.GetBytes(strMessageFullContent));
                                                    strMessageFullContent = tempLineReadData;
                                                    strMessageFullContent += "\r\n";

                                                    // The temporary file starts with its From line, so
                                                    // it is read as a one-message mbox first.
                                                    // mboxrReader now points at this file, and the
                                                    // stream stays open until the next message is cut.
                                                    tempMboxFileStream = new FileStream(tempMessageFilename, FileMode.Open, FileAccess.Read);
                                                    mboxrReader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(tempMboxFileStream, false);
                                                    mailMessage = mboxrReader.ReadNextMessage();
                                                    if (mailMessage != null)
                                                    {
                                                        blMessageRead = true;

                                                        break;
                                                    }

                                                    // When the mbox reader returns nothing, the same
                                                    // file is parsed as a single message instead.
                                                    mailMessage = Aspose.Email.MailMessage.Load(tempMessageFilename);
                                                    if (mailMessage != null)
                                                    {
                                                        blMessageRead = true;

                                                        break;
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                // The first pass ends at the second separator
                                                // whatever happened, leaving the rest of the source
                                                // in streamReader for the continuation loop. A
                                                // failed write or parse above is swallowed and also
                                                // ends here.
                                                break;
                                            }
                                        }
                                        strMessageFullContent += tempLineReadData;
                                        strMessageFullContent += "\r\n";
                                    }

                                    // Reached when the loop ran to the end of the source without a
                                    // parsed message, for example a file with a single separator
                                    // line, where the whole buffer is the one message. This write
                                    // is not wrapped in a try, so a failure goes to the entry's
                                    // catch and the entry is skipped.
                                    if ((strMessageFullContent.Length > 0) && (blMessageRead == false))
                                    {
                                        tempMessageFilename = tempFilename + "\\" + intFolderMonitor.ToString();
                                        System.IO.File.WriteAllBytes(tempMessageFilename, encodingLatin1.GetBytes(strMessageFullContent));

                                        tempMboxFileStream = new FileStream(tempMessageFilename, FileMode.Open, FileAccess.Read);
                                        mboxrReader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(tempMboxFileStream, false);
                                        // The same two-step parse as in the loop: mbox reader
                                        // first, then a single-message load.
                                        mailMessage = mboxrReader.ReadNextMessage();
                                        if (mailMessage != null)
                                        {
                                            blMessageRead = true;
                                        }
                                        else
                                        {
                                            mailMessage = Aspose.Email.MailMessage.Load(tempMessageFilename);
                                            if (mailMessage != null)
                                            {
                                                blMessageRead = true;
                                            }
                                        }
                                    }
                                    else if (blMessageRead == false)
                                    {
                                        // Nothing was buffered, so the file falls through to the
                                        // single-message path.
                                        blFolderExact = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Entries classified by extension as single messages skip the mbox
                            // reader entirely.
                            blFolderExact = false;
                        }

                        // Also entered when the container path produced no message, so such a file
                        // gets one more try as a single message.
                        if ((blFolderExact == false) || (mailMessage == null))
                        {
                            // Single Message File - Adjust File Format and Fix Attachment Issue of Emails...
                            try
                            {
                                // Releases any mbox reader before the same file is loaded as a
                                // message. Failures here are ignored, so the load still runs.
                                if (mboxrReader != null)
                                {
                                    mboxrReader.Dispose();
                                    fileReader.Close();
                                    mboxrReader = null;
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                // The text reader of the hand-cutting path is closed, because this
                                // entry is now read as one message.
                                if (streamReader != null)
                                {
                                    streamReader.Close();
                                    streamReader = null;
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                // A file that cannot be parsed throws into the catch below.
                                // mailMessage then keeps its previous value, and when that is null
                                // the message loop is skipped.
                                mailMessage = Aspose.Email.MailMessage.Load(strTreePath);

                                // The attachment rebuild runs for messages that have attachments
                                // or whose path contains "_-_-".
                                if ((mailMessage.Attachments.Count > 0) || (strTreePath.IndexOf("_-_-") != -1))
                                {
                                    // The MAPI copy supplies the attachment names and, further
                                    // down, the HTML body. It is made before mailMessage loses its
                                    // attachments, so it keeps the message's own list.
                                    Aspose.Email.Mapi.MapiMessage mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                    List<string> listMessageAttachments = new List<string>();
                                    string strMessageAttachment_Final;
                                    strMessageAttachment_Final = string.Empty;
                                    foreach (Aspose.Email.Mapi.MapiAttachment mapiAttachment in mapiMessage.Attachments)
                                    {
                                        string tempAttachmentFilename;
                                        tempAttachmentFilename = string.Empty;
                                        // Names are taken from LongFileName, then DisplayName,
                                        // then FileName.
                                        if (mapiAttachment.LongFileName != null)
                                        {
                                            tempAttachmentFilename = mapiAttachment.LongFileName;
                                        }
                                        else if (mapiAttachment.DisplayName != null)
                                        {
                                            tempAttachmentFilename = mapiAttachment.DisplayName;
                                        }
                                        else if (mapiAttachment.FileName != null)
                                        {
                                            tempAttachmentFilename = mapiAttachment.FileName;
                                        }

                                        // An attachment with none of these names is left out of
                                        // the list and so can never be matched to a file.
                                        if (tempAttachmentFilename.Length > 0)
                                        {
                                            listMessageAttachments.Add(tempAttachmentFilename);
                                        }
                                    }

                                    bool blYesRemoveAttachment;
                                    blYesRemoveAttachment = true;
                                    // For "_-_-" paths blYesRemoveAttachment is false, so matched
                                    // files only set blAttachmentFound and are not added back to
                                    // the message.
                                    if (strTreePath.IndexOf("_-_-") != -1)
                                    {
                                        blYesRemoveAttachment = false;
                                    }

                                    int tempIntPos;
                                    // The Attachments folder is looked for two levels up from the
                                    // message file. Example: C:\Mail\Inbox\msgs\a.eml gives
                                    // C:\Mail\Inbox\Attachments. A path with only one backslash
                                    // makes the second Substring throw, which ends the rebuild
                                    // with the message as loaded.
                                    tempIntPos = strTreePath.LastIndexOf('\\');
                                    string strLocalDirectory;
                                    strLocalDirectory = string.Empty;
                                    if (tempIntPos != -1)
                                    {
                                        strLocalDirectory = strTreePath.Substring(0, tempIntPos);
                                        tempIntPos = strLocalDirectory.LastIndexOf('\\');
                                        strLocalDirectory = strLocalDirectory.Substring(0, tempIntPos);
                                        strLocalDirectory += "\\Attachments";
                                    }

                                    if ((strLocalDirectory.Length > 0) && (System.IO.Directory.Exists(strLocalDirectory)))
                                    {
                                        // The message's attachments are dropped only when the
                                        // folder exists. Each listed name is then replaced by its
                                        // first matching file, and a name with no match leaves no
                                        // attachment behind.
                                        mailMessage.Attachments.Clear();

                                        // Every file under the Attachments folder, at any depth,
                                        // is a candidate.
                                        string[] strAllFilesFolders = Directory.GetFiles(strLocalDirectory, "*", SearchOption.AllDirectories);
                                        for (int forCounter_ListAttachments = 0; forCounter_ListAttachments < listMessageAttachments.Count; forCounter_ListAttachments++)
                                        {
                                            strMessageAttachment_Final = listMessageAttachments[forCounter_ListAttachments];
                                            for (int forCounterTemp = 0; forCounterTemp < strAllFilesFolders.Length; forCounterTemp++)
                                            {
                                                // Matching is a case-insensitive substring test on
                                                // the full path, so the name a.pdf also matches
                                                // ...\data.pdf. The first match in GetFiles order
                                                // wins, and the search for that name stops.
                                                if (strAllFilesFolders[forCounterTemp].IndexOf(strMessageAttachment_Final, 0, StringComparison.OrdinalIgnoreCase) != -1)
                                                {
                                                    string strMessageAttachment_Override;
                                                    strMessageAttachment_Override = strAllFilesFolders[forCounterTemp];
                                                    // The candidate is checked again as a file before it
                                                    // is attached.
                                                    if (System.IO.File.Exists(strMessageAttachment_Override))
                                                    {
                                                        blAttachmentFound = true;

                                                        Aspose.Email.Attachment tempAttachment = new Aspose.Email.Attachment(strMessageAttachment_Override);
                                                        if (blYesRemoveAttachment == true)
                                                        {
                                                            mailMessage.Attachments.Add(tempAttachment);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // Any match leads to a save into the system temporary
                                        // folder, named by the current counter, for example
                                        // <temp>\12.eml. That file is reloaded below only if a cid
                                        // link gets rewritten.
                                        if (blAttachmentFound == true)
                                        {
                                            strTempEmlFilename = System.IO.Path.GetTempPath();
                                            strTempEmlFilename = strTempEmlFilename + intFolderMonitor + ".eml";

                                            mailMessage.Save(strTempEmlFilename);
                                            // The HTML body comes from the MAPI copy made before
                                            // the attachments changed, so it still holds the
                                            // message's own cid references.
                                            string strMessageTempBody = mapiMessage.BodyHtml;

                                            // Rewriting is needed only when the body refers to
                                            // inline parts by cid.
                                            if (strMessageTempBody.IndexOf("cid:", 0) != -1)
                                            {
                                                bool blFlag;
                                                blFlag = false;

                                                // For each attachment name, a matching cid link is
                                                // looked for in the body in two forms.
                                                foreach (Aspose.Email.Mapi.MapiAttachment mapiAttachment in mapiMessage.Attachments)
                                                {
                                                    string tempAttachmentFilename;
                                                    tempAttachmentFilename = string.Empty;
                                                    if (mapiAttachment.LongFileName != null)
                                                    {
                                                        tempAttachmentFilename = mapiAttachment.LongFileName;
                                                    }
                                                    else if (mapiAttachment.DisplayName != null)
                                                    {
                                                        tempAttachmentFilename = mapiAttachment.DisplayName;
                                                    }
                                                    else if (mapiAttachment.FileName != null)
                                                    {
                                                        tempAttachmentFilename = mapiAttachment.FileName;
                                                    }

                                                    // Both the reference and the body are lowercased, so
                                                    // the first search ignores case.
                                                    string cidString = tempAttachmentFilename;
                                                    cidString = "cid:" + cidString;
                                                    cidString = cidString.ToLower();
                                                    string tempMapiMessageString = strMessageTempBody;
                                                    tempMapiMessageString = tempMapiMessageString.ToLower();

                                                    int intMessageIndex = tempMapiMessageString.IndexOf(cidString, 0);
                                                    // When "cid:<name>" is absent, the code looks for
                                                    // "/<name>", takes the text between the nearest
                                                    // earlier "cid:" and that slash as the content id,
                                                    // and searches for "cid:<id>/<name>".
                                                    if (intMessageIndex == -1)      // Blindly Fix Old "-" Format Issue...
                                                    {
                                                        try
                                                        {
                                                            string tempData_1 = "/" + tempAttachmentFilename;

                                                            int intPos_1 = tempMapiMessageString.IndexOf(tempData_1, 0);
                                                            if (intPos_1 != -1)
                                                            {
                                                                int intPos_2 = tempMapiMessageString.LastIndexOf("cid:", intPos_1);
                                                                if (intPos_2 != -1)
                                                                {
                                                                    // The id starts just after the four characters of
                                                                    // "cid:" and runs to the slash. Example:
                                                                    // "cid:part1.x/logo.png" with the cid at 10 and the
                                                                    // slash at 21 gives Substring(14, 7), which is
                                                                    // part1.x.
                                                                    string realCID = tempMapiMessageString.Substring((intPos_2 + 4), (intPos_1 - intPos_2 - 4));
                                                                    string tempData_2 = "cid:" + realCID + "/";
                                                                    tempData_2 += tempAttachmentFilename;
                                                                    tempData_2 = tempData_2.ToLower();

                                                                    // A hit here gives the start of the full reference
                                                                    // "cid:<id>/<name>" for the replacement below.
                                                                    intMessageIndex = tempMapiMessageString.IndexOf(tempData_2, 0);
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }

                                                    // The reference runs from the match to the next
                                                    // double quote in the body as it was written.
                                                    // Example: src="cid:part1.x/logo.png" yields
                                                    // cid:part1.x/logo.png, and every occurrence of it
                                                    // becomes cid:logo.png.
                                                    if (intMessageIndex != -1)
                                                    {
                                                        string tempLocalData = strMessageTempBody;
                                                        tempLocalData = tempLocalData.Remove(0, intMessageIndex);
                                                        // Only a double quote ends the reference. With no
                                                        // double quote after the match, nothing changes for
                                                        // that attachment.
                                                        int tempIntPos_1 = tempLocalData.IndexOf('\"', 0);
                                                        if (tempIntPos_1 != -1)
                                                        {
                                                            blFlag = true;

                                                            tempLocalData = tempLocalData.Substring(0, tempIntPos_1);

                                                            string tempString_OLD = tempLocalData;
                                                            string tempString_NEW = "cid:" + tempAttachmentFilename;
                                                            strMessageTempBody = strMessageTempBody.Replace(tempString_OLD, tempString_NEW);

                                                            // HtmlBody is reassigned after every rewrite, so the
                                                            // changes build up across attachments.
                                                            mailMessage.HtmlBody = strMessageTempBody;

                                                            // The matching file becomes a LinkedResource whose
                                                            // ContentId is the bare attachment name, the same
                                                            // text the rewritten cid now points at, so the
                                                            // inline part is found inside the message.
                                                            for (int forCounter_CIDs = 0; forCounter_CIDs < strAllFilesFolders.Length; forCounter_CIDs++)
                                                            {
                                                                if (strAllFilesFolders[forCounter_CIDs].IndexOf(tempAttachmentFilename, 0, StringComparison.OrdinalIgnoreCase) != -1)
                                                                {
                                                                    string strMessageAttachment_Override;
                                                                    strMessageAttachment_Override = strAllFilesFolders[forCounter_CIDs];

                                                                    Aspose.Email.Attachment tempAttachment = new Aspose.Email.Attachment(strMessageAttachment_Override);
                                                                    mailMessage.Attachments.Remove(tempAttachment);
                                                                    Aspose.Email.LinkedResource res = new Aspose.Email.LinkedResource(strMessageAttachment_Override);
                                                                    res.ContentId = tempAttachmentFilename;
                                                                    mailMessage.LinkedResources.Add(res);

                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Saving and reloading gives a message whose body
                                                // and linked resources come from one parsed file.
                                                // Without a rewrite, the saved temporary file is not
                                                // used.
                                                if (blFlag == true)
                                                {
                                                    mailMessage.Save(strTempEmlFilename);
                                                    mailMessage = Aspose.Email.MailMessage.Load(strTempEmlFilename);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Reached only when loading and the rebuild succeeded; it marks
                                // the entry as single-message for the code at the end of the
                                // entry.
                                blFolderExact = false;
                            }
                            catch
                            {
                            }
                        }

                        // For IMAP output, the target folder path is built on the server before
                        // this entry's messages are sent. folderPath is consumed from a copy
                        // segment by segment and rebuilt into the server path. The rebuilt value
                        // stays in folderPath for the rest of this call, so later entries walk
                        // that value again.
                        if (iSavingType == 21)
                        {
                            // Any value other than -1 lets the while loop start; each pass then
                            // sets it from the next slash.
                            int intPos = 1;
                            string tempFolderPath_TEMP = folderPath;
                            folderPath = string.Empty;

                            // chk_Office365 selects the Chilkat client. Otherwise intImapLibrary 0
                            // uses the Aspose client and any other value uses MailBee.
                            if (chk_Office365.Checked == true)
                            {
                                while (intPos != -1)
                                {
                                    // Takes the text before the next slash and cuts it at the
                                    // first '!'. Example: "Inbox!x/Work" first yields "Inbox!x",
                                    // then "Inbox".
                                    intPos = tempFolderPath_TEMP.IndexOf('/');
                                    if (intPos != -1)
                                    {
                                        strFolderName = tempFolderPath_TEMP.Substring(0, intPos);
                                        int intPosTemp = strFolderName.IndexOf('!', 0);
                                        if (intPosTemp != -1)
                                        {
                                            strFolderName = strFolderName.Remove(intPosTemp, strFolderName.Length - intPosTemp);
                                        }

                                        // A number after the last space is removed. For
                                        // example, "Sent Items 12" becomes "Sent Items".
                                        strFolderName = funRemoveTrailingNumber(strFolderName);
                                        strFolderName = strFolderName.Trim();

                                        string strFolderSuffix = string.Empty;
                                        if (chk_SchemaValidate.Checked == true)
                                        {
                                            // The ref call can change strFolderName. Its return
                                            // value, when not empty, replaces the name used on the
                                            // server.
                                            strFolderSuffix = funGetStringAfterBlackList(ref strFolderName);
                                        }

                                        if (strFolderSuffix.Length > 0)
                                        {
                                            strFolderName = strFolderSuffix;
                                        }
                                        // With chk_FolderNameFix set and uploadProtocol 13 or 28,
                                        // a slash left in the name becomes an underscore. A
                                        // segment cut at a slash holds none, so such a slash can
                                        // only come from the calls above.
                                        if ((chk_FolderNameFix.Checked == true) && ((uploadProtocol == 13) || (uploadProtocol == 28)))
                                        {
                                            if (strFolderName.IndexOf("/", 0) != -1)
                                            {
                                                strFolderName = strFolderName.Replace("/", "_");
                                            }
                                        }
                                        string strFinalClientFolder = string.Empty;
                                        // The first segment is used without a leading slash, and
                                        // later ones are joined with a slash. Example without
                                        // blSOGo: segments Inbox and Work give Inbox, then
                                        // Inbox/Work. With blSOGo, a first segment other than
                                        // Inbox gets a leading slash.
                                        if (folderPath.Length == 0)
                                        {
                                            strFinalClientFolder = strFolderName;

                                            if (blSOGo == true)
                                            {
                                                if (strFinalClientFolder.Equals("Inbox", System.StringComparison.OrdinalIgnoreCase) == false)
                                                {
                                                    strFinalClientFolder = "/" + strFinalClientFolder;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With blSOGo, later segments are placed after
                                            // "/INBOX" once any "/INBOX" inside the name has
                                            // become "/".
                                            if (blSOGo == true)
                                            {
                                                strFolderName = strFolderName.Replace("/INBOX", "/");
                                                strFinalClientFolder = "/INBOX" + strFolderName;
                                            }
                                            else
                                            {
                                                strFinalClientFolder = "/" + strFolderName;
                                            }
                                        }

                                        try
                                        {
                                            // Lists the mailboxes under the candidate path and
                                            // compares each returned name after splitting it on
                                            // the server's separator and rejoining it with '/'.
                                            // Example: a server using '.' returns Inbox.Work,
                                            // which becomes Inbox/Work and matches regardless of
                                            // case.
                                            Chilkat.Mailboxes mailboxes = clientImapTargetChilkat.ListMailboxes(folderPath + strFinalClientFolder, "*");
                                            string[] arrDirecoryFolders;
                                            bool blFoundFolder;
                                            blFoundFolder = false;
                                            if (mailboxes.Count > 0)
                                            {
                                                try
                                                {
                                                    // SeparatorChar is a string, and every character in
                                                    // it is used as a split point.
                                                    char[] seperator = clientImapTargetChilkat.SeparatorChar.ToCharArray();
                                                    for (int i = 0; i < mailboxes.Count; i++)
                                                    {
                                                        try
                                                        {
                                                            arrDirecoryFolders = mailboxes.GetName(i).Split(seperator);
                                                            string strTempDirecoryFolders = arrDirecoryFolders[0];
                                                            for (int k = 1; k < arrDirecoryFolders.Length; k++)
                                                            {
                                                                strTempDirecoryFolders = strTempDirecoryFolders + "/" + arrDirecoryFolders[k];
                                                            }
                                                            // string.Compare with true ignores case, so Inbox
                                                            // and INBOX count as the same folder.
                                                            if (string.Compare(strTempDirecoryFolders, folderPath + strFinalClientFolder, true) == 0)
                                                            {
                                                                blFoundFolder = true;
                                                                break;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            if (blFoundFolder == false)
                                            {
                                                string tempAppendText = folderPath;
                                                // folderPath is extended before the create call, and
                                                // tempAppendText keeps the parent so that a second
                                                // name can be built if creation fails.
                                                folderPath = folderPath + strFinalClientFolder;

                                                try
                                                {
                                                    folderPath = folderPath.Trim();

                                                    bool blCreateTestFolder;
                                                    // Chilkat reports a failed create by returning false
                                                    // rather than by throwing, so the fallback is chosen
                                                    // from the return value.
                                                    blCreateTestFolder = clientImapTargetChilkat.CreateMailbox(folderPath);
                                                    if (!blCreateTestFolder)
                                                    {
                                                        try
                                                        {
                                                            folderPath = tempAppendText;
                                                            // The fallback joins parent and segment with '_'
                                                            // instead of a slash. Example: parent Inbox and
                                                            // segment Work give Inbox_Work. For the first
                                                            // segment the parent is empty, so the result is
                                                            // _Work.
                                                            folderPath = folderPath + '_' + strFolderName;
                                                            folderPath = folderPath.Trim();

                                                            // The fallback name is listed first and created only
                                                            // if no mailbox of that name exists.
                                                            mailboxes = clientImapTargetChilkat.ListMailboxes(folderPath, "*");

                                                            blFoundFolder = false;
                                                            if (mailboxes.Count > 0)
                                                            {
                                                                try
                                                                {
                                                                    char[] seperator = clientImapTargetChilkat.SeparatorChar.ToCharArray();
                                                                    for (int i = 0; i < mailboxes.Count; i++)
                                                                    {
                                                                        try
                                                                        {
                                                                            arrDirecoryFolders = mailboxes.GetName(i).Split(seperator);
                                                                            string strTempDirecoryFolders = arrDirecoryFolders[0];
                                                                            for (int k = 1; k < arrDirecoryFolders.Length; k++)
                                                                            {
                                                                                strTempDirecoryFolders = strTempDirecoryFolders + "/" + arrDirecoryFolders[k];
                                                                            }
                                                                            if (string.Compare(strTempDirecoryFolders, folderPath, true) == 0)
                                                                            {
                                                                                blFoundFolder = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                        catch
                                                                        {
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }

                                                            if (blFoundFolder == false)
                                                            {
                                                                blCreateTestFolder = clientImapTargetChilkat.CreateMailbox(folderPath);
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else
                                            {
                                                // An existing folder is used as it is, by appending
                                                // the segment.
                                                folderPath = folderPath + strFinalClientFolder;
                                            }
                                        }
                                        catch
                                        {
                                            // If the first listing throws, the path is extended
                                            // anyway, so later segments still nest under the
                                            // intended name.
                                            folderPath = folderPath + strFinalClientFolder;
                                        }
                                        // Drops the consumed segment and its slash. Example:
                                        // "Inbox/Work/Done" becomes "Work/Done".
                                        tempFolderPath_TEMP = tempFolderPath_TEMP.Remove(0, intPos + 1);
                                    }
                                    else
                                    {
                                        // No slash is left, so this is the last segment. It gets
                                        // the same cleanup as the others, and the break below ends
                                        // the walk.
                                        int intPosTemp = tempFolderPath_TEMP.IndexOf('!', 0);
                                        if (intPosTemp != -1)
                                        {
                                            tempFolderPath_TEMP = tempFolderPath_TEMP.Remove(intPosTemp, tempFolderPath_TEMP.Length - intPosTemp);
                                        }

                                        strFolderName = tempFolderPath_TEMP;
                                        strFolderName = funRemoveTrailingNumber(strFolderName);
                                        strFolderName = strFolderName.Trim();

                                        string strFolderSuffix = string.Empty;
                                        if (chk_SchemaValidate.Checked == true)
                                        {
                                            strFolderSuffix = funGetStringAfterBlackList(ref strFolderName);
                                        }

                                        if (strFolderSuffix.Length > 0)
                                        {
                                            strFolderName = strFolderSuffix;
                                        }
                                        if ((chk_FolderNameFix.Checked == true) && ((uploadProtocol == 13) || (uploadProtocol == 28)))
                                        {
                                            if (strFolderName.IndexOf("/", 0) != -1)
                                            {
                                                strFolderName = strFolderName.Replace("/", "_");
                                            }
                                        }
                                        string strFinalClientFolder = string.Empty;
                                        if (folderPath.Length == 0)
                                        {
                                            strFinalClientFolder = strFolderName;

                                            if (blSOGo == true)
                                            {
                                                if (strFinalClientFolder.Equals("Inbox", System.StringComparison.OrdinalIgnoreCase) == false)
                                                {
                                                    strFinalClientFolder = "/" + strFinalClientFolder;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (blSOGo == true)
                                            {
                                                strFolderName = strFolderName.Replace("/INBOX", "/");
                                                strFinalClientFolder = "/INBOX" + strFolderName;
                                            }
                                            else
                                            {
                                                strFinalClientFolder = "/" + strFolderName;
                                            }
                                        }

                                        try
                                        {
                                            Chilkat.Mailboxes mailboxes = clientImapTargetChilkat.ListMailboxes(folderPath + strFinalClientFolder, "*");
                                            string[] arrDirecoryFolders;
                                            bool blFoundFolder;
                                            blFoundFolder = false;
                                            if (mailboxes.Count > 0)
                                            {
                                                try
                                                {
                                                    char[] seperator = clientImapTargetChilkat.SeparatorChar.ToCharArray();
                                                    for (int i = 0; i < mailboxes.Count; i++)
                                                    {
                                                        try
                                                        {
                                                            arrDirecoryFolders = mailboxes.GetName(i).Split(seperator);
                                                            string strTempDirecoryFolders = arrDirecoryFolders[0];
                                                            for (int k = 1; k < arrDirecoryFolders.Length; k++)
                                                            {
                                                                strTempDirecoryFolders = strTempDirecoryFolders + "/" + arrDirecoryFolders[k];
                                                            }
                                                            if (string.Compare(strTempDirecoryFolders, (folderPath + strFinalClientFolder), true) == 0)
                                                            {
                                                                blFoundFolder = true;
                                                                break;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            if (blFoundFolder == false)
                                            {
                                                string tempAppendText = folderPath;
                                                folderPath = folderPath + strFinalClientFolder;
                                                try
                                                {
                                                    folderPath = folderPath.Trim();
                                                    bool blCreateTestFolder;
                                                    blCreateTestFolder = clientImapTargetChilkat.CreateMailbox(folderPath);
                                                    // For the last segment, failure of the first create
                                                    // leads to the underscore fallback as for inner
                                                    // segments, plus one more step below.
                                                    if (!blCreateTestFolder)
                                                    {
                                                        try
                                                        {
                                                            folderPath = tempAppendText;
                                                            folderPath = folderPath + '_' + strFolderName;
                                                            folderPath = folderPath.Trim();

                                                            mailboxes = clientImapTargetChilkat.ListMailboxes(folderPath, "*");

                                                            blFoundFolder = false;

                                                            // The listing result is checked for null here before
                                                            // its Count is read.
                                                            if ((mailboxes != null) && (mailboxes.Count > 0))
                                                            {
                                                                try
                                                                {
                                                                    char[] seperator = clientImapTargetChilkat.SeparatorChar.ToCharArray();
                                                                    for (int i = 0; i < mailboxes.Count; i++)
                                                                    {
                                                                        try
                                                                        {
                                                                            arrDirecoryFolders = mailboxes.GetName(i).Split(seperator);
                                                                            string strTempDirecoryFolders = arrDirecoryFolders[0];
                                                                            for (int k = 1; k < arrDirecoryFolders.Length; k++)
                                                                            {
                                                                                strTempDirecoryFolders = strTempDirecoryFolders + "/" + arrDirecoryFolders[k];
                                                                            }
                                                                            if (string.Compare(strTempDirecoryFolders, folderPath, true) == 0)
                                                                            {
                                                                                blFoundFolder = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                        catch
                                                                        {
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }

                                                            if (blFoundFolder == false)
                                                            {
                                                                blCreateTestFolder = clientImapTargetChilkat.CreateMailbox(folderPath);
                                                                // Only the last segment gets a third attempt. After
                                                                // a failed fallback create, the client disconnects
                                                                // and reconnects, every slash becomes '_' and the
                                                                // first character is dropped. Example: "/A/B"
                                                                // becomes "A_B".
                                                                if (!blCreateTestFolder)
                                                                {
                                                                    try
                                                                    {
                                                                        clientImapTargetChilkat.Disconnect();
                                                                    }
                                                                    catch
                                                                    {
                                                                    }

                                                                    try
                                                                    {
                                                                        bool bTemp;
                                                                        // Reconnects to strHost_Target and logs in with the
                                                                        // stored target user and password. Failures are
                                                                        // ignored, and the create below is tried anyway.
                                                                        bTemp = clientImapTargetChilkat.Connect(strHost_Target);
                                                                        if (bTemp)
                                                                        {
                                                                            clientImapTargetChilkat.Login(strUserId_Target, strPassword_Target);
                                                                        }
                                                                    }
                                                                    catch
                                                                    {
                                                                    }

                                                                    // This flattened name is the one the uploads use
                                                                    // when the creation succeeds.
                                                                    folderPath = folderPath.Replace('/', '_');
                                                                    folderPath = folderPath.Remove(0, 1);
                                                                    blCreateTestFolder = clientImapTargetChilkat.CreateMailbox(folderPath);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else
                                            {
                                                folderPath = folderPath + strFinalClientFolder;
                                            }
                                        }
                                        catch
                                        {
                                            folderPath = folderPath + strFinalClientFolder;
                                        }
                                        // Ends the walk after the last segment; folderPath now
                                        // holds the full server path used by the uploads.
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The MailBee client (intImapLibrary 1) is reconnected when its
                                // connection dropped. The new object replaces only this method's
                                // parameter and is used by the folder calls and uploads later in
                                // this call.
                                if (intImapLibrary == 1)
                                {
                                    try
                                    {
                                        if (clientImapTargetMailBee.IsConnected == false)
                                        {
                                            try
                                            {
                                                // A new client object is made instead of
                                                // reconnecting the old one; a failed connect or
                                                // login is ignored here.
                                                clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                bool blConnected = clientImapTargetMailBee.Connect(strHost_Target, intPort_Target);
                                                if (blConnected)
                                                {
                                                    blConnected = clientImapTargetMailBee.Login(strUserId_Target, strPassword_Target);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Same segment walk as above, but existence is checked with the
                                // Aspose ExistFolder call or a MailBee DownloadFolders query
                                // instead of listing and comparing names.
                                while (intPos != -1)
                                {
                                    intPos = tempFolderPath_TEMP.IndexOf('/');
                                    if (intPos != -1)
                                    {
                                        strFolderName = tempFolderPath_TEMP.Substring(0, intPos);
                                        int intPosTemp = strFolderName.IndexOf('!', 0);
                                        if (intPosTemp != -1)
                                        {
                                            strFolderName = strFolderName.Remove(intPosTemp, strFolderName.Length - intPosTemp);
                                        }

                                        strFolderName = funRemoveTrailingNumber(strFolderName);
                                        strFolderName = strFolderName.Trim();

                                        string strFolderSuffix = string.Empty;
                                        if (chk_SchemaValidate.Checked == true)
                                        {
                                            strFolderSuffix = funGetStringAfterBlackList(ref strFolderName);
                                        }

                                        // tempStrFolder keeps the name after
                                        // funGetStringAfterBlackList but before the suffix
                                        // replacement and the slash change. With chk_FolderNameFix
                                        // set and a non-empty suffix, a folder already on the
                                        // server under that name is used instead of creating a new
                                        // one.
                                        string tempStrFolder = strFolderName;
                                        if (strFolderSuffix.Length > 0)
                                        {
                                            strFolderName = strFolderSuffix;
                                        }
                                        if ((chk_FolderNameFix.Checked == true) && ((uploadProtocol == 13) || (uploadProtocol == 28)))
                                        {
                                            if (strFolderName.IndexOf("/", 0) != -1)
                                            {
                                                strFolderName = strFolderName.Replace("/", "_");
                                            }
                                        }
                                        string strFinalClientFolder = string.Empty;
                                        if (folderPath.Length == 0)
                                        {
                                            strFinalClientFolder = strFolderName;

                                            if (blSOGo == true)
                                            {
                                                if (strFinalClientFolder.Equals("Inbox", System.StringComparison.OrdinalIgnoreCase) == false)
                                                {
                                                    strFinalClientFolder = "/" + strFinalClientFolder;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (blSOGo == true)
                                            {
                                                strFolderName = strFolderName.Replace("/INBOX", "/");
                                                strFinalClientFolder = "/INBOX" + strFolderName;
                                            }
                                            else
                                            {
                                                strFinalClientFolder = "/" + strFolderName;
                                            }
                                        }
                                        try
                                        {
                                            // Aspose client: a missing folder is created and
                                            // creation errors are ignored, so folderPath is
                                            // extended whether or not the folder exists
                                            // afterwards.
                                            if (intImapLibrary == 0)
                                            {
                                                bool blCreate;
                                                blCreate = !clientImapTarget.ExistFolder(folderPath + strFinalClientFolder);

                                                // The alternative name is checked only when the
                                                // first name is missing. If folderPath plus
                                                // tempStrFolder exists, that text replaces
                                                // strFinalClientFolder and nothing is created.
                                                if ((blCreate == true) && (chk_FolderNameFix.Checked == true) && (strFolderSuffix.Length > 0))
                                                {
                                                    blCreate = !clientImapTarget.ExistFolder(folderPath + tempStrFolder);
                                                    if (blCreate == false)
                                                    {
                                                        strFinalClientFolder = tempStrFolder;
                                                    }
                                                }

                                                // blCreate stays true only when neither name was
                                                // found on the server.
                                                if (blCreate == true)
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                    try
                                                    {
                                                        folderPath = folderPath.Trim();
                                                        clientImapTarget.CreateFolder(folderPath);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                }
                                            }
                                            else
                                            {
                                                // MailBee lists the folders matching the candidate
                                                // name, and an empty collection means the folder is
                                                // missing. With chk_FolderNameFix and a suffix, a
                                                // second query replaces the first result, so the
                                                // decision below rests on the tempStrFolder query
                                                // alone.
                                                MailBee.ImapMail.FolderCollection tempFolderCollection;
                                                tempFolderCollection = clientImapTargetMailBee.DownloadFolders(false, null, (folderPath + strFinalClientFolder));
                                                if ((chk_FolderNameFix.Checked == true) && (strFolderSuffix.Length > 0))
                                                {
                                                    tempFolderCollection = clientImapTargetMailBee.DownloadFolders(false, null, (folderPath + tempStrFolder));

                                                    if (tempFolderCollection.Count > 0)
                                                    {
                                                        strFinalClientFolder = tempStrFolder;
                                                    }
                                                }

                                                // Creation happens only when the last query returned
                                                // no folders.
                                                if (tempFolderCollection.Count == 0)
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                    try
                                                    {
                                                        folderPath = folderPath.Trim();
                                                        // A failed MailBee create is ignored for inner
                                                        // segments; only the last segment retries below.
                                                        clientImapTargetMailBee.CreateFolder(folderPath);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // Any exception from the checks still extends the
                                            // path, as in the Chilkat walk.
                                            folderPath = folderPath + strFinalClientFolder;
                                        }
                                        // The same trimming as in the Chilkat walk: the consumed
                                        // segment and its slash are removed.
                                        tempFolderPath_TEMP = tempFolderPath_TEMP.Remove(0, intPos + 1);
                                    }
                                    else
                                    {
                                        int intPosTemp = tempFolderPath_TEMP.IndexOf('!', 0);
                                        if (intPosTemp != -1)
                                        {
                                            tempFolderPath_TEMP = tempFolderPath_TEMP.Remove(intPosTemp, tempFolderPath_TEMP.Length - intPosTemp);
                                        }

                                        strFolderName = tempFolderPath_TEMP;
                                        strFolderName = funRemoveTrailingNumber(strFolderName);
                                        strFolderName = strFolderName.Trim();

                                        string strFolderSuffix = string.Empty;
                                        if (chk_SchemaValidate.Checked == true)
                                        {
                                            strFolderSuffix = funGetStringAfterBlackList(ref strFolderName);
                                        }

                                        // The name is kept for the alternative-folder check before
                                        // any suffix replaces it.
                                        string tempStrFolder = strFolderName;
                                        if (strFolderSuffix.Length > 0)
                                        {
                                            strFolderName = strFolderSuffix;
                                        }
                                        if ((chk_FolderNameFix.Checked == true) && ((uploadProtocol == 13) || (uploadProtocol == 28)))
                                        {
                                            if (strFolderName.IndexOf("/", 0) != -1)
                                            {
                                                strFolderName = strFolderName.Replace("/", "_");
                                            }
                                        }
                                        string strFinalClientFolder = string.Empty;
                                        if (folderPath.Length == 0)
                                        {
                                            strFinalClientFolder = strFolderName;

                                            if (blSOGo == true)
                                            {
                                                if (strFinalClientFolder.Equals("Inbox", System.StringComparison.OrdinalIgnoreCase) == false)
                                                {
                                                    strFinalClientFolder = "/" + strFinalClientFolder;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (blSOGo == true)
                                            {
                                                strFolderName = strFolderName.Replace("/INBOX", "/");
                                                strFinalClientFolder = "/INBOX" + strFolderName;
                                            }
                                            else
                                            {
                                                strFinalClientFolder = "/" + strFolderName;
                                            }
                                        }
                                        try
                                        {
                                            if (intImapLibrary == 0)
                                            {
                                                bool blCreate;
                                                blCreate = !clientImapTarget.ExistFolder(folderPath + strFinalClientFolder);

                                                if ((blCreate == true) && (chk_FolderNameFix.Checked == true) && (strFolderSuffix.Length > 0))
                                                {
                                                    blCreate = !clientImapTarget.ExistFolder(folderPath + tempStrFolder);
                                                    if (blCreate == false)
                                                    {
                                                        strFinalClientFolder = tempStrFolder;
                                                    }
                                                }

                                                if (blCreate == true)
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                    try
                                                    {
                                                        folderPath = folderPath.Trim();
                                                        clientImapTarget.CreateFolder(folderPath);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                }
                                            }
                                            else
                                            {
                                                MailBee.ImapMail.FolderCollection tempFolderCollection;
                                                // The same query pair as for inner segments; the
                                                // second query decides when chk_FolderNameFix and a
                                                // suffix apply.
                                                tempFolderCollection = clientImapTargetMailBee.DownloadFolders(false, null, (folderPath + strFinalClientFolder));
                                                if ((chk_FolderNameFix.Checked == true) && (strFolderSuffix.Length > 0))
                                                {
                                                    tempFolderCollection = clientImapTargetMailBee.DownloadFolders(false, null, (folderPath + tempStrFolder));
                                                    if (tempFolderCollection.Count > 0)
                                                    {
                                                        strFinalClientFolder = tempStrFolder;
                                                    }
                                                }

                                                if (tempFolderCollection.Count == 0)
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                    try
                                                    {
                                                        folderPath = folderPath.Trim();
                                                        clientImapTargetMailBee.CreateFolder(folderPath);
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // For the last segment with MailBee only, an
                                                        // "already exists." error turns every slash in the
                                                        // full path into '_' and tries once more. Example:
                                                        // Inbox/Work becomes Inbox_Work.
                                                        if ((exp.Message.IndexOf("already exists.", 0, StringComparison.OrdinalIgnoreCase) != -1))
                                                        {
                                                            folderPath = folderPath.Replace('/', '_');
                                                            try
                                                            {
                                                                folderPath = folderPath.Trim();
                                                                clientImapTargetMailBee.CreateFolder(folderPath);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    folderPath = folderPath + strFinalClientFolder;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            folderPath = folderPath + strFinalClientFolder;
                                        }
                                        // Leaves the walk after the last segment, with folderPath
                                        // as the full server path.
                                        break;
                                    }
                                }
                            }
                        }

                        // OPIM MBOX output calls RGE.WriteOPIM once per entry, before any message
                        // is written.
                        if (iSavingType == 22)
                        {
                            string tempFolderName = string.Empty;
                            int intPos = folderPath.LastIndexOf('\\');
                            if (intPos != -1)
                            {
                                tempFolderName = folderPath.Substring(intPos + 1);
                            }

                            // The path is the output folder plus its own last segment. Example:
                            // D:\Out\Inbox gives D:\Out\Inbox\Inbox, next to the
                            // D:\Out\Inbox\Inbox.mbox that the per-message branch appends to.
                            RGE.WriteOPIM(folderPath + "\\" + tempFolderName, OPIMType.MBox);
                        }

                        // Path of the temporary EML written when a body starts with From. It
                        // starts as tempFilename itself, for which File.Exists returns false when
                        // it is a directory, so the delete at the end of each message only removes
                        // a file actually written.
                        string strMessageFullPath = tempFilename;

                        long lngFileSize = 0;
                        // Split-PST threshold, local to this entry, while intFolderMonitor runs
                        // across entries. Example: entry 2 starts at message 251. 251 ≥ 100 runs a
                        // check and moves the threshold to 200; 252 ≥ 200 checks again and moves
                        // it to 300; checks then resume at 300.
                        int monitorMessageSize = 100;

                        // One pass per message: the message is written, then the next one is read
                        // at the bottom, either cut from the source text or taken from
                        // mboxrReader. A null message ends the loop.
                        while (mailMessage != null)
                        {
                            try
                            {
                                // An Abort answer from an upload prompt sets this flag and ends
                                // the loop before the next message.
                                if (blSoftwareRegistered == true)
                                {
                                    break;
                                }
                                // The counter is checked before it is incremented, so with
                                // blWaterMark set exactly messages 1 to 25 are processed across
                                // all entries.
                                if ((blWaterMark == true) && (intFolderMonitor >= 25))
                                {
                                    break;
                                }

                                // Messages are numbered from 1, and this number names most
                                // per-message files below.
                                intFolderMonitor++;
                                func_Monitor(intFolderMonitor);

                                // Unicode MAPI copy used by the PST branch, the duplicate check,
                                // the header blocks and attachment handling. The From-body step
                                // below can rebuild it.
                                Aspose.Email.Mapi.MapiMessage mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                // For "_-_-" paths, each attachment is saved to tempFilename
                                // followed by its index, for example tempFilename plus 0, and
                                // removed when the saved file is under 100 bytes.
                                if (strTreePath.IndexOf("_-_-") != -1)
                                {
                                    bool blMessageAttachmentAdded = false;

                                    for (int forCounter_Attachments = 0; forCounter_Attachments < mapiMessage.Attachments.Count; forCounter_Attachments++)
                                    {
                                        try
                                        {
                                            // The index is appended straight to tempFilename, so
                                            // these files sit next to that path, not inside it.
                                            string tempAttachmentFilename_Local = tempFilename;
                                            tempAttachmentFilename_Local = tempAttachmentFilename_Local + forCounter_Attachments.ToString();
                                            if (System.IO.File.Exists(tempAttachmentFilename_Local))
                                            {
                                                System.IO.File.Delete(tempAttachmentFilename_Local);
                                            }
                                            // An existing file of that name was deleted first, so
                                            // the size read next belongs to this attachment.
                                            mapiMessage.Attachments[forCounter_Attachments].Save(tempAttachmentFilename_Local);

                                            lngFileSize = new System.IO.FileInfo(tempAttachmentFilename_Local).Length;
                                            if (lngFileSize < 100)
                                            {
                                                blMessageAttachmentAdded = true;

                                                mapiMessage.Attachments.RemoveAt(forCounter_Attachments);
                                                // Stepping the index back after RemoveAt keeps the
                                                // next attachment from being skipped. Example: with
                                                // a 50-byte attachment at 0 and a 2 KB one at 1, the
                                                // first is removed, the index goes to -1 and then 0,
                                                // and the 2 KB one is checked there.
                                                forCounter_Attachments = forCounter_Attachments - 1;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // mailMessage is rebuilt from the MAPI copy only when
                                    // something was removed.
                                    if (blMessageAttachmentAdded == true)
                                    {
                                        try
                                        {
                                            Aspose.Email.Mapi.MailConversionOptions options = new Aspose.Email.Mapi.MailConversionOptions();
                                            options.ConvertAsTnef = false;
                                            // TNEF conversion is turned off, so the result is a
                                            // plain MIME message.
                                            mailMessage = mapiMessage.ToMailMessage(options);
                                        }
                                        catch (Exception)
                                        {
                                            string strLocalMessageFilename;
                                            strLocalMessageFilename = tempFilename;
                                            // Fallback route through a Unicode MSG file named from
                                            // the counter, for example tempFilename +
                                            // "_TEMP__3.msg" for message 3, since "_TEMP_" and "_"
                                            // are joined.
                                            strLocalMessageFilename = strLocalMessageFilename + "_TEMP_" + "_" + intFolderMonitor.ToString() + ".msg";

                                            mapiMessage.Save(strLocalMessageFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                                            Aspose.Email.MsgLoadOptions msgOptions = new Aspose.Email.MsgLoadOptions();
                                            // The reload prefers UTF-8 text and does not keep TNEF
                                            // attachments.
                                            msgOptions.PrefferedTextEncoding = System.Text.Encoding.UTF8;
                                            msgOptions.PreserveTnefAttachments = false;
                                            mailMessage = Aspose.Email.MailMessage.Load(strLocalMessageFilename, msgOptions);
                                        }
                                    }
                                }

                                bool blStatus = true;
                                // With chk_DuplicateFilter set, funDuplicateCheckStatus decides
                                // from the MAPI copy, the sender text and the date. False skips
                                // every output for this message, but the loop still reads the next
                                // one. A null From throws into the catch that covers the whole
                                // message.
                                if (chk_DuplicateFilter.Checked == true)
                                {
                                    blStatus = funDuplicateCheckStatus(mapiMessage, mailMessage.From.ToString(), mailMessage.Date);
                                }
                                if (blStatus == true)
                                {
                                    // message starts as the same object as mailMessage and is the
                                    // one every output saves. The From-body step may replace it
                                    // with a reloaded copy.
                                    Aspose.Email.MailMessage message = mailMessage;

                                    try
                                    {
                                        string messageStart;
                                        // Bodies shorter than five characters make Substring
                                        // throw, which skips this step. Example: a body beginning
                                        // "From bob" trims to "From" and matches, while "Hi, From"
                                        // gives "Hi, F" and does not.
                                        messageStart = mapiMessage.Body.Substring(0, 5);
                                        messageStart = messageStart.Trim();
                                        bool blOk;
                                        blOk = messageStart.Contains("From");
                                        if (blOk == true)
                                        {
                                            try
                                            {
                                                strMessageFullPath = tempFilename;
                                                strMessageFullPath = strMessageFullPath + intFolderMonitor.ToString() + ".eml";

                                                // A file left by an earlier message with the same
                                                // counter is removed before the save.
                                                if (System.IO.File.Exists(strMessageFullPath))
                                                {
                                                    System.IO.File.Delete(strMessageFullPath);
                                                }
                                                // Round trip through a temporary EML named with the
                                                // counter, for example tempFilename + "12.eml".
                                                message.Save(strMessageFullPath, Aspose.Email.SaveOptions.DefaultEml);
                                                if (System.IO.File.Exists(strMessageFullPath))
                                                {
                                                    byte[] bytes = System.IO.File.ReadAllBytes(strMessageFullPath);
                                                    string strMessageData = System.Text.Encoding.UTF8.GetString(bytes);
                                                    // A quoted-printable "=2E" at a line end stands for
                                                    // a literal dot, and it is turned back into "."
                                                    // before the file is reloaded.
                                                    strMessageData = strMessageData.Replace("=2E\r\n", ".\r\n");
                                                    System.IO.File.WriteAllBytes(strMessageFullPath, System.Text.Encoding.UTF8.GetBytes(strMessageData));
                                                    message = Aspose.Email.MailMessage.Load(strMessageFullPath);

                                                    // The MAPI copy is rebuilt from the reloaded message
                                                    // with default conversion options, not the Unicode
                                                    // option used at the top of the loop.
                                                    mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(message);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // With both boxes checked, the MAPI delivery time becomes the
                                    // submit time. This reaches outputs that read mapiMessage,
                                    // such as the PST and the Date line of the header blocks, but
                                    // not saves made from message.
                                    if (chk_DuplicateFilter.Checked == true && chk_ConvertASDraft.Checked == true)
                                    {
                                        mapiMessage.DeliveryTime = mapiMessage.ClientSubmitTime;
                                    }

                                    // Different Saving Formats...
                                    if (iSavingType == 0)    // Sending Data to Offline PST...
                                    {
                                        try
                                        {
                                            // CheckPstSize gets the target folder by ref and can
                                            // replace folderInfo_Write. The threshold then moves
                                            // up by 100.
                                            if ((chk_SplitPST.Checked == true) && (intFolderMonitor >= monitorMessageSize))
                                            {
                                                CheckPstSize(ref folderInfo_Write, strTreePath, strCurrentFolder);
                                                monitorMessageSize = monitorMessageSize + 100;
                                            }

                                            // An AddMessage failure is swallowed, and the message
                                            // is not counted.
                                            folderInfo_Write.AddMessage(mapiMessage);
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 1)    // Sending Data to Offline MSG...
                                    {
                                        // Naming rule shared by the file outputs, in three steps.
                                        // First, funTempSubjectName gives a subject-based name,
                                        // and name_N is used if that file exists. Then a probe
                                        // creates and deletes an empty file of that name. If the
                                        // probe file cannot be created, the counter alone is used.
                                        // Example: Report.msg exists and message 8 gives
                                        // Report_8.msg. If that cannot be created, the result is
                                        // 8.msg.
                                        string strFileName = string.Empty;
                                        string tempFilename_Value = string.Empty;
                                        strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                        tempFilename_Value = folderPath + "\\" + strFileName + ".msg";

                                        if (System.IO.File.Exists(tempFilename_Value) == true)
                                        {
                                            tempFilename_Value = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".msg";
                                        }

                                        try
                                        {
                                            // The probe only tests that the name can be created;
                                            // its result is judged by File.Exists just below.
                                            System.IO.File.Create(tempFilename_Value).Close();
                                        }
                                        catch
                                        {
                                        }

                                        if (System.IO.File.Exists(tempFilename_Value))
                                        {
                                            System.IO.File.Delete(tempFilename_Value);
                                        }
                                        else
                                        {
                                            // The counter-only name is not probed again before the
                                            // save.
                                            tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + ".msg";
                                        }

                                        Aspose.Email.MsgSaveOptions msgOptions = new Aspose.Email.MsgSaveOptions(Aspose.Email.MailMessageSaveType.OutlookMessageFormatUnicode);
                                        // PreserveOriginalDates keeps the message's own dates in
                                        // the saved MSG.
                                        msgOptions.PreserveOriginalDates = true;

                                        message.Save(tempFilename_Value, msgOptions);

                                        intMessageMigratedCounter++;
                                    }
                                    else if (iSavingType == 3)    // Sending Data to Offline MHTML...
                                    {
                                        // uploadProtocol 7 saves MHTML. Any other value writes an
                                        // HTML page with a header block and links to saved
                                        // attachments.
                                        if (uploadProtocol == 7)
                                        {
                                            string strFileName = string.Empty;
                                            string tempFilename_Value = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                            tempFilename_Value = folderPath + "\\" + strFileName + ".mhtml";

                                            if (System.IO.File.Exists(tempFilename_Value) == true)
                                            {
                                                tempFilename_Value = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".mhtml";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value))
                                            {
                                                System.IO.File.Delete(tempFilename_Value);
                                            }
                                            else
                                            {
                                                tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + ".mhtml";
                                            }

                                            message.Save(tempFilename_Value, Aspose.Email.SaveOptions.DefaultMhtml);

                                            intMessageMigratedCounter++;
                                        }
                                        else
                                        {
                                            // An intermediate Unicode MSG is saved by counter and
                                            // deleted once the HTML exists. This save is outside
                                            // the inner try, so its failure skips the message
                                            // through the message-level catch.
                                            string strMsgFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".msg";

                                            try
                                            {
                                                // The body encoding is set to UTF-8 before saving; a
                                                // failure to set it is ignored.
                                                message.BodyEncoding = System.Text.Encoding.UTF8;
                                            }
                                            catch
                                            {
                                            }

                                            message.Save(strMsgFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                                            try
                                            {
                                                string strFileName = string.Empty;
                                                string tempFilename_Value = string.Empty;
                                                strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                                tempFilename_Value = folderPath + "\\" + strFileName + ".html";

                                                if (System.IO.File.Exists(tempFilename_Value) == true)
                                                {
                                                    tempFilename_Value = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".html";
                                                }

                                                try
                                                {
                                                    System.IO.File.Create(tempFilename_Value).Close();
                                                }
                                                catch
                                                {
                                                }

                                                if (System.IO.File.Exists(tempFilename_Value))
                                                {
                                                    System.IO.File.Delete(tempFilename_Value);
                                                }
                                                else
                                                {
                                                    tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + ".html";
                                                }

                                                string strHtmlFilename = tempFilename_Value;
                                                // The library's HTML is saved first; it is rewritten
                                                // below with the header block in front.
                                                message.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);

                                                // The intermediate MSG is no longer needed once the
                                                // HTML exists.
                                                if (System.IO.File.Exists(strMsgFilename))
                                                {
                                                    System.IO.File.Delete(strMsgFilename);
                                                }

                                                // The raw HTML bytes are read before any attachment
                                                // is saved, and they are decoded as UTF-8 when the
                                                // page is rebuilt.
                                                byte[] bytes = System.IO.File.ReadAllBytes(strHtmlFilename);

                                                Aspose.Email.Mapi.MapiMessage tempMapiMessage;
                                                // A fresh Unicode MAPI copy of message supplies the
                                                // attachment list, so it reflects every change made
                                                // to message above.
                                                tempMapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                                string strAttachments;
                                                strAttachments = string.Empty;
                                                // Each attachment has its own try, so one failed
                                                // save leaves the rest and the page unaffected.
                                                foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                                {
                                                    try
                                                    {
                                                        string fileName;
                                                        fileName = string.Empty;
                                                        if (attachment.LongFileName != null)
                                                        {
                                                            fileName = attachment.LongFileName;
                                                        }
                                                        else if (attachment.DisplayName != null)
                                                        {
                                                            fileName = attachment.DisplayName;
                                                        }
                                                        else if (attachment.FileName != null)
                                                        {
                                                            fileName = attachment.FileName;
                                                        }
                                                        // Attachments go into an Attachments folder under
                                                        // the output folder, created on first use.
                                                        string tempLocalFilename = folderPath + "\\" + "Attachments";
                                                        if (!System.IO.Directory.Exists(tempLocalFilename))
                                                        {
                                                            System.IO.Directory.CreateDirectory(tempLocalFilename);
                                                        }

                                                        // funAttachmentFileName keeps only the part after
                                                        // the last slash or backslash, so a name like
                                                        // ..\x\a.pdf is saved as a.pdf in the Attachments
                                                        // folder.
                                                        fileName = funAttachmentFileName(fileName);

                                                        try
                                                        {
                                                            string targetFilePath = tempLocalFilename + "\\" + fileName;
                                                            // A name already saved by an earlier message gets
                                                            // the message counter in front, as in the other
                                                            // outputs, so no attachment is lost.
                                                            if (System.IO.File.Exists(targetFilePath))
                                                            {
                                                                fileName = intFolderMonitor.ToString() + "_" + fileName;
                                                                targetFilePath = tempLocalFilename + "\\" + fileName;
                                                            }
                                                            attachment.Save(targetFilePath);
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        // An attachment with no usable name gets no link.
                                                        if (fileName.Length > 0)
                                                        {
                                                            // Links are relative to the page's folder, matching
                                                            // where the file was just saved, and the name is
                                                            // inserted as it is.
                                                            strAttachments = strAttachments + "<a href='Attachments/" + fileName + "'>" + fileName + "</a>" + "<br>";
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }

                                                string strFontFamily = "Arial";
                                                // The header block is built field by field, each in
                                                // its own try, so a missing From, To or Subject just
                                                // leaves that line out.
                                                string tempHTMLString = "<div style=\"font-family:" + strFontFamily + "\">";
                                                try
                                                {
                                                    // The delivery time of the MAPI copy is preferred
                                                    // for the Date line.
                                                    if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                                        tempHTMLString = tempHTMLString + "Date: " + mapiMessage.DeliveryTime.ToString() + "<br>";
                                                    else if (message.Date.ToString().Length > 0)
                                                        tempHTMLString = tempHTMLString + "Date: " + message.Date.ToString() + "<br>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (message.From.ToString().Length > 0)
                                                        tempHTMLString = tempHTMLString + "From:" + message.From.ToString() + "<br>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (message.To.ToString().Length > 0)
                                                        tempHTMLString = tempHTMLString + "To:" + message.To.ToString() + "<br>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // CC and BCC lines appear only when the collection
                                                    // has entries.
                                                    if (message.CC.Count > 0)
                                                        tempHTMLString = tempHTMLString + "CC:" + message.CC.ToString() + "<br>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (message.Bcc.Count > 0)
                                                        tempHTMLString = tempHTMLString + "BCC:" + message.Bcc.ToString() + "<br>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (message.Subject.Length > 0)
                                                        tempHTMLString = tempHTMLString + "Subject: " + message.Subject + "<br>";
                                                }
                                                catch
                                                {
                                                }
                                                // The attachment links come after the subject and
                                                // end with a line break.
                                                if (strAttachments.Length > 0)
                                                    tempHTMLString = tempHTMLString + "Attachments: " + strAttachments + "<br>";
                                                tempHTMLString = tempHTMLString + "\r\n";
                                                // The final page is the header block, a line break,
                                                // the library's HTML and a trailing <br>.
                                                tempHTMLString = tempHTMLString + System.Text.Encoding.UTF8.GetString(bytes);
                                                tempHTMLString = tempHTMLString + "<br>";

                                                // The page is written back over the same file as
                                                // UTF-8.
                                                System.IO.File.WriteAllBytes(strHtmlFilename, System.Text.Encoding.UTF8.GetBytes(tempHTMLString));

                                                intMessageMigratedCounter++;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else if (iSavingType == 2)    // Sending Data to Offline EML...
                                    {
                                        string strFileName = string.Empty;
                                        string tempFilename_Value = string.Empty;
                                        strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                        tempFilename_Value = folderPath + "\\" + strFileName + ".eml";

                                        // A name already taken by an earlier EML, or by its
                                        // SIEVE-suffixed form, leads to the name_N variant.
                                        if ((System.IO.File.Exists(tempFilename_Value) == true) || (System.IO.File.Exists(tempFilename_Value + cls_Variables.strExtention_SIEVE) == true))
                                        {
                                            tempFilename_Value = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".eml";
                                        }

                                        try
                                        {
                                            System.IO.File.Create(tempFilename_Value).Close();
                                        }
                                        catch
                                        {
                                        }

                                        if (System.IO.File.Exists(tempFilename_Value))
                                        {
                                            System.IO.File.Delete(tempFilename_Value);
                                        }
                                        else
                                        {
                                            // Probe failed: the counter alone names the file.
                                            tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + ".eml";
                                        }

                                        // uploadProtocol 3 adds cls_Variables.strExtention_SIEVE
                                        // to the final name.
                                        if (uploadProtocol == 3)
                                        {
                                            tempFilename_Value = tempFilename_Value + cls_Variables.strExtention_SIEVE;
                                        }
                                        // Saved as EML with the default options; the counter is
                                        // bumped only if the save does not throw.
                                        message.Save(tempFilename_Value, Aspose.Email.SaveOptions.DefaultEml);

                                        intMessageMigratedCounter++;
                                    }
                                    else if (iSavingType == 4)    // Sending Data to MBOX Format...
                                    {
                                        // Writes to the shared mboxWriter. This branch never opens
                                        // or closes it, so it has to be open before messages
                                        // arrive.
                                        mboxWriter.WriteMessage(message);
                                        intMessageMigratedCounter++;
                                    }
                                    else if (iSavingType == 5)    // Sending Data to PDF...
                                    {
                                        // PDF output: the message goes through MSG and HTML as in
                                        // the HTML output, but its attachments are only named in
                                        // the header and then embedded in the PDF rather than
                                        // saved to a folder.
                                        string strMsgFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".msg";
                                        if (System.IO.File.Exists(strMsgFilename))
                                        {
                                            System.IO.File.Delete(strMsgFilename);
                                        }

                                        try
                                        {
                                            message.BodyEncoding = System.Text.Encoding.UTF8;
                                        }
                                        catch
                                        {
                                        }

                                        message.Save(strMsgFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                                        try
                                        {
                                            // This HTML file is named by the counter only, and it
                                            // is deleted once the PDF is written.
                                            string strHtmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".html";
                                            message.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);
                                            if (System.IO.File.Exists(strMsgFilename))
                                            {
                                                System.IO.File.Delete(strMsgFilename);
                                            }

                                            byte[] bytes = System.IO.File.ReadAllBytes(strHtmlFilename);

                                            Aspose.Email.Mapi.MapiMessage tempMapiMessage;
                                            tempMapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                            string strAttachments;
                                            strAttachments = string.Empty;
                                            // Only the names are collected here; the files
                                            // themselves are embedded further down.
                                            foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                            {
                                                string fileName;
                                                fileName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                {
                                                    fileName = attachment.LongFileName;
                                                }
                                                else if (attachment.DisplayName != null)
                                                {
                                                    fileName = attachment.DisplayName;
                                                }
                                                else if (attachment.FileName != null)
                                                {
                                                    fileName = attachment.FileName;
                                                }

                                                if (fileName.Length > 0)
                                                {
                                                    strAttachments = strAttachments + fileName + "<br>";
                                                }
                                            }

                                            string strFontFamily = "Arial";
                                            string tempHTMLString = "<div style=\"font-family:" + strFontFamily + "\">";
                                            try
                                            {
                                                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + mapiMessage.DeliveryTime.ToString() + "<br>";
                                                else if (message.Date.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + message.Date.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.From.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "From:" + message.From.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.To.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "To:" + message.To.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.CC.Count > 0)
                                                    tempHTMLString = tempHTMLString + "CC:" + message.CC.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Bcc.Count > 0)
                                                    tempHTMLString = tempHTMLString + "BCC:" + message.Bcc.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Subject.Length > 0)
                                                    tempHTMLString = tempHTMLString + "Subject: " + message.Subject + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (strAttachments.Length > 0)
                                                tempHTMLString = tempHTMLString + "Attachments: " + strAttachments + "<br>";
                                            tempHTMLString = tempHTMLString + "\r\n";
                                            tempHTMLString = tempHTMLString + System.Text.Encoding.UTF8.GetString(bytes);
                                            tempHTMLString = tempHTMLString + "<br>";

                                            System.IO.File.WriteAllBytes(strHtmlFilename, System.Text.Encoding.UTF8.GetBytes(tempHTMLString));

                                            // The PDF name follows the same probe rule as the
                                            // other file outputs.
                                            string strFileName = string.Empty;
                                            string tempFilename_Value_PDF = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                            tempFilename_Value_PDF = folderPath + "\\" + strFileName + ".pdf";

                                            if (System.IO.File.Exists(tempFilename_Value_PDF) == true)
                                            {
                                                tempFilename_Value_PDF = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".pdf";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value_PDF).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value_PDF))
                                            {
                                                System.IO.File.Delete(tempFilename_Value_PDF);
                                            }
                                            else
                                            {
                                                tempFilename_Value_PDF = folderPath + "\\" + intFolderMonitor.ToString() + ".pdf";
                                            }

                                            // Without attachments, Aspose.Pdf writes straight to
                                            // the final name. With attachments it writes to
                                            // _ErrorAttachment.pdf in the output folder, which the
                                            // stamped copy later replaces.
                                            string errortempFilename_Value = tempFilename_Value_PDF;
                                            if (tempMapiMessage.Attachments.Count > 0)
                                                errortempFilename_Value = folderPath + "\\" + "_ErrorAttachment" + ".pdf";

                                            // The HTML file is read through a stream, and its path
                                            // is also given to HtmlLoadOptions.
                                            using (FileStream filestream = new FileStream(strHtmlFilename, FileMode.Open))
                                            {
                                                // Pages are laid out in portrait.
                                                Aspose.Pdf.HtmlLoadOptions hlo = new Aspose.Pdf.HtmlLoadOptions(strHtmlFilename);
                                                hlo.PageInfo.IsLandscape = false;
                                                Aspose.Pdf.Document document = new Aspose.Pdf.Document(filestream, hlo);

                                                document.Save(errortempFilename_Value);
                                            }

                                            // _FinalError.pdf is the stamper's output in the
                                            // output folder. It is copied to the final name or
                                            // deleted below, so every message reuses this fixed
                                            // name.
                                            string strTempFilename_OverallError = folderPath + "\\" + "_FinalError" + ".pdf";
                                            string FILE = strTempFilename_OverallError;

                                            // iTextSharp reads the Aspose.Pdf output.
                                            PdfReader reader = new PdfReader(errortempFilename_Value);
                                            using FileStream fileStream = new FileStream(FILE, FileMode.Create);

                                            // PdfStamper copies that document into FILE, adding
                                            // embedded files and an optional text layer.
                                            PdfStamper pdfStamper = new PdfStamper(reader, fileStream);
                                            PdfWriter pdfWriter = pdfStamper.Writer;

                                            // Each attachment has its own try, so one that cannot
                                            // be saved or embedded is left out without stopping
                                            // the rest.
                                            foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                            {
                                                string fileName;
                                                fileName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                {
                                                    fileName = attachment.LongFileName;
                                                }
                                                else if (attachment.DisplayName != null)
                                                {
                                                    fileName = attachment.DisplayName;
                                                }
                                                else if (attachment.FileName != null)
                                                {
                                                    fileName = attachment.FileName;
                                                }
                                                try
                                                {
                                                    if (fileName != null)
                                                    {
                                                        fileName = funAttachmentFileName(fileName);
                                                        // Each attachment is saved in the temporary folder,
                                                        // embedded, and then deleted, so it never replaces a
                                                        // PDF already written to the output folder.
                                                        attachment.Save(tempFilename + '\\' + fileName);
                                                        string fileSpec = tempFilename + '\\' + fileName;
                                                        // The full temporary path is passed as both the
                                                        // description and the file name shown in the PDF.
                                                        PdfFileSpecification filespec = PdfFileSpecification.FileEmbedded(pdfWriter, fileSpec, fileSpec, null);
                                                        pdfWriter.AddFileAttachment(fileSpec, filespec);
                                                        if (File.Exists(fileSpec))
                                                        {
                                                            File.Delete(fileSpec);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // With blWaterMark set, every page gets a centred line
                                            // of text beneath the content. Pages are numbered from
                                            // 1.
                                            if (blWaterMark == true)
                                            {
                                                // Loop over the pages
                                                for (int i_W = 1; i_W <= reader.NumberOfPages; ++i_W)
                                                {
                                                    iTextSharp.text.Rectangle tempRectangle = reader.GetPageSizeWithRotation(i_W);

                                                    PdfContentByte content = pdfStamper.GetUnderContent(i_W);
                                                    // Helvetica at size 25, blue, at 40% fill opacity,
                                                    // and turned 45 degrees about the page centre.
                                                    content.SetFontAndSize(BaseFont.CreateFont("Helvetica", BaseFont.WINANSI, false), 25);
                                                    PdfGState gsTemp = new PdfGState();
                                                    gsTemp.FillOpacity = 0.4f;
                                                    content.SetGState(gsTemp);
                                                    content.SetColorFill(iTextSharp.text.BaseColor.Blue);
                                                    content.BeginText();
                                                    content.ShowTextAligned(Element.ALIGN_CENTER, "Solrara-MacMailMigrator", tempRectangle.Width / 2, tempRectangle.Height / 2, 45f);
                                                    content.EndText();
                                                }
                                            }

                                            // close the 2 PDF objects
                                            pdfStamper.Close();
                                            // The stamper is closed first, so FILE is complete
                                            // before it is copied below.
                                            reader.Close();

                                            // With blWaterMark set, the stamped copy always
                                            // replaces the Aspose.Pdf output. With no attachments
                                            // both share the final path, so deleting the old file
                                            // first lets File.Copy, which does not overwrite,
                                            // succeed.
                                            if (blWaterMark == true)
                                            {
                                                if (System.IO.File.Exists(FILE))
                                                {
                                                    if (System.IO.File.Exists(errortempFilename_Value))
                                                    {
                                                        System.IO.File.Delete(errortempFilename_Value);
                                                    }

                                                    System.IO.File.Copy(FILE, tempFilename_Value_PDF);
                                                    System.IO.File.Delete(FILE);
                                                }
                                            }
                                            else
                                            {
                                                // Without blWaterMark, the stamped copy is used only
                                                // when attachments were embedded.
                                                if (System.IO.File.Exists(FILE) && tempMapiMessage.Attachments.Count > 0)
                                                {
                                                    if (System.IO.File.Exists(errortempFilename_Value))
                                                    {
                                                        System.IO.File.Delete(errortempFilename_Value);
                                                    }

                                                    System.IO.File.Copy(FILE, tempFilename_Value_PDF);
                                                    System.IO.File.Delete(FILE);
                                                }
                                                else
                                                {
                                                    // Otherwise the Aspose.Pdf output already at the
                                                    // final name is kept, and the stamped copy is
                                                    // deleted.
                                                    if (System.IO.File.Exists(FILE))
                                                    {
                                                        System.IO.File.Delete(FILE);
                                                    }
                                                }
                                            }

                                            if (System.IO.File.Exists(strHtmlFilename))
                                            {
                                                System.IO.File.Delete(strHtmlFilename);
                                            }

                                            try
                                            {
                                                // Syncfusion reopens the final PDF, blanks its
                                                // author, creator, keywords, subject, title and
                                                // producer, and saves it in place. A failure keeps
                                                // the file as it is.
                                                Syncfusion.Pdf.Parsing.PdfLoadedDocument loadedDocument = new Syncfusion.Pdf.Parsing.PdfLoadedDocument(tempFilename_Value_PDF);

                                                loadedDocument.DocumentInformation.Author = "";
                                                // Creation and modification dates are both set to
                                                // the time of conversion.
                                                loadedDocument.DocumentInformation.CreationDate = DateTime.Now;
                                                loadedDocument.DocumentInformation.Creator = "";
                                                loadedDocument.DocumentInformation.Keywords = "";
                                                loadedDocument.DocumentInformation.Subject = "";
                                                loadedDocument.DocumentInformation.Title = "";
                                                loadedDocument.DocumentInformation.ModificationDate = DateTime.Now;
                                                loadedDocument.DocumentInformation.Producer = "";

                                                loadedDocument.Save();
                                                loadedDocument.Close(true);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            // Counted once the PDF steps finish, even if the
                                            // metadata step failed.
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 6)
                                    {
                                        // Builds the same header-and-HTML page as the HTML output
                                        // and saves each attachment to the Attachments folder.
                                        string strMsgFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".msg";
                                        if (System.IO.File.Exists(strMsgFilename))
                                        {
                                            System.IO.File.Delete(strMsgFilename);
                                        }

                                        try
                                        {
                                            message.BodyEncoding = System.Text.Encoding.UTF8;
                                        }
                                        catch
                                        {
                                        }

                                        message.Save(strMsgFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                                        try
                                        {
                                            string strHtmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".html";
                                            message.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);
                                            if (System.IO.File.Exists(strMsgFilename))
                                            {
                                                System.IO.File.Delete(strMsgFilename);
                                            }

                                            byte[] bytes = System.IO.File.ReadAllBytes(strHtmlFilename);

                                            Aspose.Email.Mapi.MapiMessage tempMapiMessage;
                                            tempMapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                            string strAttachments;
                                            strAttachments = string.Empty;
                                            // Unlike the HTML output there is no try per
                                            // attachment, so one failing attachment ends this
                                            // message's block before it is counted.
                                            foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                            {
                                                string fileName;
                                                fileName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                {
                                                    fileName = attachment.LongFileName;
                                                }
                                                else if (attachment.DisplayName != null)
                                                {
                                                    fileName = attachment.DisplayName;
                                                }
                                                else if (attachment.FileName != null)
                                                {
                                                    fileName = attachment.FileName;
                                                }
                                                fileName = funAttachmentFileName(fileName);
                                                string tempLocalFilename = folderPath + "\\" + "Attachments";
                                                if (!System.IO.Directory.Exists(tempLocalFilename))
                                                {
                                                    System.IO.Directory.CreateDirectory(tempLocalFilename);
                                                }

                                                // The same counter prefix as the HTML output keeps
                                                // an earlier message's file of the same name.
                                                string targetFilePath = tempLocalFilename + "\\" + fileName;
                                                if (System.IO.File.Exists(targetFilePath))
                                                {
                                                    fileName = intFolderMonitor.ToString() + "_" + fileName;
                                                    targetFilePath = tempLocalFilename + "\\" + fileName;
                                                }
                                                attachment.Save(targetFilePath);

                                                if (fileName.Length > 0)
                                                {
                                                    strAttachments = strAttachments + fileName + "<br>";
                                                }
                                            }

                                            string strFontFamily = "Arial";
                                            string tempHTMLString = "<div style=\"font-family:" + strFontFamily + "\">";
                                            try
                                            {
                                                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + mapiMessage.DeliveryTime.ToString() + "<br>";
                                                else if (message.Date.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + message.Date.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.From.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "From:" + message.From.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.To.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "To:" + message.To.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.CC.Count > 0)
                                                    tempHTMLString = tempHTMLString + "CC:" + message.CC.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Bcc.Count > 0)
                                                    tempHTMLString = tempHTMLString + "BCC:" + message.Bcc.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Subject.Length > 0)
                                                    tempHTMLString = tempHTMLString + "Subject: " + message.Subject + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (strAttachments.Length > 0)
                                                tempHTMLString = tempHTMLString + "Attachments: " + strAttachments + "<br>";
                                            tempHTMLString = tempHTMLString + "\r\n";
                                            tempHTMLString = tempHTMLString + System.Text.Encoding.UTF8.GetString(bytes);
                                            tempHTMLString = tempHTMLString + "<br>";

                                            System.IO.File.WriteAllBytes(strHtmlFilename, System.Text.Encoding.UTF8.GetBytes(tempHTMLString));

                                            string strFileName = string.Empty;
                                            string tempFilename_Value_TXT = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                            tempFilename_Value_TXT = folderPath + "\\" + strFileName + ".txt";

                                            if (System.IO.File.Exists(tempFilename_Value_TXT) == true)
                                            {
                                                tempFilename_Value_TXT = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".txt";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value_TXT).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value_TXT))
                                            {
                                                System.IO.File.Delete(tempFilename_Value_TXT);
                                            }
                                            else
                                            {
                                                tempFilename_Value_TXT = folderPath + "\\" + intFolderMonitor.ToString() + ".pdf";
                                            }

                                            if (System.IO.File.Exists(strHtmlFilename))
                                            {
                                                System.IO.File.Delete(strHtmlFilename);
                                            }
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 7)
                                    {
                                        // RTF output: the header-and-HTML page is built as for the
                                        // HTML output, then Aspose.Words converts it to RTF under
                                        // the probed subject name, and the HTML file is deleted.
                                        string strMsgFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".msg";
                                        if (System.IO.File.Exists(strMsgFilename))
                                        {
                                            System.IO.File.Delete(strMsgFilename);
                                        }

                                        try
                                        {
                                            message.BodyEncoding = System.Text.Encoding.UTF8;
                                        }
                                        catch
                                        {
                                        }

                                        message.Save(strMsgFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                                        try
                                        {
                                            string strHtmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".html";
                                            message.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);
                                            if (System.IO.File.Exists(strMsgFilename))
                                            {
                                                System.IO.File.Delete(strMsgFilename);
                                            }

                                            byte[] bytes = System.IO.File.ReadAllBytes(strHtmlFilename);

                                            Aspose.Email.Mapi.MapiMessage tempMapiMessage;
                                            tempMapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                            string strAttachments;
                                            strAttachments = string.Empty;
                                            // No try per attachment here either, so a failed save
                                            // skips the conversion for this message.
                                            foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                            {
                                                string fileName;
                                                fileName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                {
                                                    fileName = attachment.LongFileName;
                                                }
                                                else if (attachment.DisplayName != null)
                                                {
                                                    fileName = attachment.DisplayName;
                                                }
                                                else if (attachment.FileName != null)
                                                {
                                                    fileName = attachment.FileName;
                                                }
                                                fileName = funAttachmentFileName(fileName);
                                                string tempLocalFilename = folderPath + "\\" + "Attachments";
                                                if (!System.IO.Directory.Exists(tempLocalFilename))
                                                {
                                                    System.IO.Directory.CreateDirectory(tempLocalFilename);
                                                }

                                                string targetFilePath = tempLocalFilename + "\\" + fileName;
                                                if (System.IO.File.Exists(targetFilePath))
                                                {
                                                    fileName = intFolderMonitor.ToString() + "_" + fileName;
                                                    targetFilePath = tempLocalFilename + "\\" + fileName;
                                                }
                                                attachment.Save(targetFilePath);

                                                if (fileName.Length > 0)
                                                {
                                                    strAttachments = strAttachments + fileName + "<br>";
                                                }
                                            }

                                            string strFontFamily = "Arial";
                                            string tempHTMLString = "<div style=\"font-family:" + strFontFamily + "\">";
                                            try
                                            {
                                                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + mapiMessage.DeliveryTime.ToString() + "<br>";
                                                else if (message.Date.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + message.Date.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.From.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "From:" + message.From.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.To.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "To:" + message.To.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.CC.Count > 0)
                                                    tempHTMLString = tempHTMLString + "CC:" + message.CC.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Bcc.Count > 0)
                                                    tempHTMLString = tempHTMLString + "BCC:" + message.Bcc.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Subject.Length > 0)
                                                    tempHTMLString = tempHTMLString + "Subject: " + message.Subject + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (strAttachments.Length > 0)
                                                tempHTMLString = tempHTMLString + "Attachments: " + strAttachments + "<br>";
                                            tempHTMLString = tempHTMLString + "\r\n";
                                            tempHTMLString = tempHTMLString + System.Text.Encoding.UTF8.GetString(bytes);
                                            tempHTMLString = tempHTMLString + "<br>";

                                            System.IO.File.WriteAllBytes(strHtmlFilename, System.Text.Encoding.UTF8.GetBytes(tempHTMLString));

                                            string strFileName = string.Empty;
                                            string tempFilename_Value_RTF = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                            tempFilename_Value_RTF = folderPath + "\\" + strFileName + ".rtf";

                                            if (System.IO.File.Exists(tempFilename_Value_RTF) == true)
                                            {
                                                tempFilename_Value_RTF = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".rtf";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value_RTF).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value_RTF))
                                            {
                                                System.IO.File.Delete(tempFilename_Value_RTF);
                                            }
                                            else
                                            {
                                                tempFilename_Value_RTF = folderPath + "\\" + intFolderMonitor.ToString() + ".rtf";
                                            }

                                            // Aspose.Words loads the finished HTML page, so the
                                            // header block ends up at the top of the RTF.
                                            Aspose.Words.Document doc = new Aspose.Words.Document(strHtmlFilename);
                                            // The RTF goes to the probed name, and only then is
                                            // the HTML file removed.
                                            doc.Save(tempFilename_Value_RTF, Aspose.Words.SaveFormat.Rtf);
                                            if (System.IO.File.Exists(strHtmlFilename))
                                            {
                                                System.IO.File.Delete(strHtmlFilename);
                                            }
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 8)
                                    {
                                        // DOC output follows the RTF path, with a try around each
                                        // attachment.
                                        string strMsgFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".msg";
                                        if (System.IO.File.Exists(strMsgFilename))
                                        {
                                            System.IO.File.Delete(strMsgFilename);
                                        }

                                        try
                                        {
                                            message.BodyEncoding = System.Text.Encoding.UTF8;
                                        }
                                        catch
                                        {
                                        }

                                        message.Save(strMsgFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                        try
                                        {
                                            string strHtmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".html";
                                            message.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);
                                            if (System.IO.File.Exists(strMsgFilename))
                                            {
                                                System.IO.File.Delete(strMsgFilename);
                                            }

                                            byte[] bytes = System.IO.File.ReadAllBytes(strHtmlFilename);

                                            Aspose.Email.Mapi.MapiMessage tempMapiMessage;
                                            tempMapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                            string strAttachments;
                                            strAttachments = string.Empty;
                                            // One failing attachment is skipped without stopping
                                            // the page.
                                            foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                            {
                                                try
                                                {
                                                    string fileName;
                                                    fileName = string.Empty;
                                                    if (attachment.LongFileName != null)
                                                    {
                                                        fileName = attachment.LongFileName;
                                                    }
                                                    else if (attachment.DisplayName != null)
                                                    {
                                                        fileName = attachment.DisplayName;
                                                    }
                                                    else if (attachment.FileName != null)
                                                    {
                                                        fileName = attachment.FileName;
                                                    }

                                                    // Attachment names first go through
                                                    // funModifyAttachmentName by ref, then through
                                                    // funAttachmentFileName.
                                                    funModifyAttachmentName(ref fileName);
                                                    fileName = funAttachmentFileName(fileName);

                                                    string tempLocalFilename = folderPath + "\\" + "Attachments";
                                                    if (!System.IO.Directory.Exists(tempLocalFilename))
                                                    {
                                                        System.IO.Directory.CreateDirectory(tempLocalFilename);
                                                    }

                                                    string targetFilePath = tempLocalFilename + "\\" + fileName;
                                                    if (System.IO.File.Exists(targetFilePath))
                                                    {
                                                        fileName = intFolderMonitor.ToString() + "_" + fileName;
                                                        targetFilePath = tempLocalFilename + "\\" + fileName;
                                                    }
                                                    attachment.Save(targetFilePath);

                                                    if (fileName.Length > 0)
                                                    {
                                                        strAttachments = strAttachments + fileName + "<br>";
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            string strFontFamily = "Arial";
                                            string tempHTMLString = "<div style=\"font-family:" + strFontFamily + "\">";
                                            try
                                            {
                                                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + mapiMessage.DeliveryTime.ToString() + "<br>";
                                                else if (message.Date.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + message.Date.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.From.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "From:" + message.From.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.To.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "To:" + message.To.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.CC.Count > 0)
                                                    tempHTMLString = tempHTMLString + "CC:" + message.CC.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Bcc.Count > 0)
                                                    tempHTMLString = tempHTMLString + "BCC:" + message.Bcc.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (message.Subject.Length > 0)
                                                    tempHTMLString = tempHTMLString + "Subject: " + message.Subject + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (strAttachments.Length > 0)
                                                tempHTMLString = tempHTMLString + "Attachments: " + strAttachments + "<br>";
                                            tempHTMLString = tempHTMLString + "\r\n";
                                            tempHTMLString = tempHTMLString + System.Text.Encoding.UTF8.GetString(bytes);
                                            tempHTMLString = tempHTMLString + "<br>";

                                            System.IO.File.WriteAllBytes(strHtmlFilename, System.Text.Encoding.UTF8.GetBytes(tempHTMLString));

                                            string strFileName = string.Empty;
                                            string tempFilename_Value_DOC = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                            tempFilename_Value_DOC = folderPath + "\\" + strFileName + ".doc";
                                            if (System.IO.File.Exists(tempFilename_Value_DOC) == true)
                                            {
                                                tempFilename_Value_DOC = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".doc";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value_DOC).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value_DOC))
                                            {
                                                System.IO.File.Delete(tempFilename_Value_DOC);
                                            }
                                            else
                                            {
                                                tempFilename_Value_DOC = folderPath + "\\" + intFolderMonitor.ToString() + ".doc";
                                            }

                                            Aspose.Words.Document doc = null;
                                            // Aspose.Words loads the finished HTML page and saves
                                            // it in the binary DOC format.
                                            doc = new Aspose.Words.Document(strHtmlFilename);
                                            doc.Save(tempFilename_Value_DOC, Aspose.Words.SaveFormat.Doc);
                                            if (System.IO.File.Exists(strHtmlFilename))
                                            {
                                                System.IO.File.Delete(strHtmlFilename);
                                            }
                                            intMessageMigratedCounter++;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else if (iSavingType == 9)
                                    {
                                        // EML output under the probed subject name.
                                        string tempFilename_Value = string.Empty;
                                        string strEmlFilename = string.Empty;
                                        tempFilename_Value = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                        strEmlFilename = folderPath + "\\" + tempFilename_Value + ".eml";
                                        if (System.IO.File.Exists(strEmlFilename) == true)
                                        {
                                            strEmlFilename = folderPath + "\\" + tempFilename_Value + "_" + intFolderMonitor.ToString() + ".eml";
                                        }
                                        try
                                        {
                                            System.IO.File.Create(strEmlFilename).Close();
                                        }
                                        catch
                                        {
                                        }

                                        if (System.IO.File.Exists(strEmlFilename))
                                        {
                                            System.IO.File.Delete(strEmlFilename);
                                        }
                                        else
                                        {
                                            strEmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".eml";
                                        }

                                        message.Save(strEmlFilename, Aspose.Email.SaveOptions.DefaultEml);
                                        // After saving, the file's last-write time is set to the
                                        // message Date.
                                        System.IO.File.SetLastWriteTime(strEmlFilename, message.Date);
                                        intMessageMigratedCounter++;
                                    }
                                    else if (iSavingType == 10)    // Sending Data to Lotus Notes...
                                    {
                                        // Lotus Notes output works next to tempFilename: an MSG
                                        // copy and an HTML copy are written, the HTML becomes the
                                        // MIME body of a new Memo document, and both files are
                                        // deleted afterwards. notesSession and notesDatabase have
                                        // to be open already.
                                        string strTempEmailPath;
                                        strTempEmailPath = tempFilename;
                                        // Temporary names carry "_TEMP_" and the counter, for
                                        // example tempFilename + "_TEMP_5.msg".
                                        string strMsgFilename = strTempEmailPath + "_TEMP_" + intFolderMonitor.ToString() + ".msg";
                                        if (System.IO.File.Exists(strMsgFilename))
                                        {
                                            System.IO.File.Delete(strMsgFilename);
                                        }

                                        try
                                        {
                                            message.BodyEncoding = System.Text.Encoding.UTF8;
                                        }
                                        catch
                                        {
                                        }

                                        message.Save(strMsgFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                        try
                                        {
                                            // The HTML copy feeds the Notes MIME body below.
                                            string strHtmlFilename = strTempEmailPath + "_TEMP_" + intFolderMonitor.ToString() + ".html";
                                            message.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);
                                            if (System.IO.File.Exists(strHtmlFilename))
                                            {
                                                string strFrom = string.Empty;
                                                try
                                                {
                                                    strFrom = message.From.ToString();
                                                }
                                                catch
                                                {
                                                }
                                                string strSubject = string.Empty;
                                                try
                                                {
                                                    strSubject = message.Subject.ToString();
                                                }
                                                catch
                                                {
                                                }

                                                try
                                                {
                                                    // Stream, document and MIME headers are built in
                                                    // this order. The whole Notes step shares one try,
                                                    // so any failure leaves the message uncounted.
                                                    Domino.NotesStream notesStream = notesSession.CreateStream();
                                                    Domino.NotesDocument notesDocument = notesDatabase.CreateDocument();
                                                    notesDocument.ReplaceItemValue("Form", "Memo");
                                                    Domino.NotesMIMEEntity mimeEntity = notesDocument.CreateMIMEEntity("Body");
                                                    mimeEntity.CreateHeader("Subject").SetHeaderVal(strSubject);
                                                    Domino.NotesMIMEHeader mimeHeader = mimeEntity.CreateHeader("SendTo");
                                                    mimeHeader.SetHeaderVal(message.To.ToString());
                                                    mimeEntity.CreateHeader("From").SetHeaderVal(strFrom);
                                                    notesDocument.ReplaceItemValue("PostedDate", message.Date);
                                                    // The file is opened with an empty charset argument;
                                                    // the content type set next declares UTF-8 HTML.
                                                    notesStream.Open(strHtmlFilename, "");
                                                    // The stream's bytes become the Body entity with the
                                                    // content type text/html;charset=UTF-8.
                                                    mimeEntity.SetContentFromBytes(notesStream, "text/html;charset=UTF-8", default(Domino.MIME_ENCODING));
                                                    notesSession.ConvertMime = true;
                                                    // Attachments are embedded into a separate rich-text
                                                    // item named Attachments, each through a file
                                                    // written at tempFilename followed directly by the
                                                    // cleaned name, then deleted.
                                                    Domino.NotesRichTextItem richTextItem = notesDocument.CreateRichTextItem("Attachments");
                                                    foreach (Aspose.Email.Attachment attachment in message.Attachments)
                                                    {
                                                        try
                                                        {
                                                            // Double quotes are removed from the attachment name
                                                            // before path parts are stripped.
                                                            string strAttachmentName = funAttachmentFileName(attachment.Name.Replace("\"", ""));
                                                            attachment.Save(strTempEmailPath + strAttachmentName);
                                                            richTextItem.EmbedObject(Domino.EMBED_TYPE.EMBED_ATTACHMENT, "", strTempEmailPath + strAttachmentName, "Attachments");
                                                            System.IO.File.Delete(strTempEmailPath + strAttachmentName);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    notesDocument.Save(true, true, false);
                                                    // After saving, the document is filed into the Notes
                                                    // folder named by strCurrentFolder; the true
                                                    // argument asks for the folder to be created if
                                                    // needed.
                                                    notesDocument.PutInFolder(strCurrentFolder, true);
                                                    notesStream.Close();
                                                    intMessageMigratedCounter++;
                                                }
                                                catch
                                                {
                                                }

                                                // The temporary files are removed whether or not the
                                                // Notes step succeeded.
                                                try
                                                {
                                                    System.IO.File.Delete(strHtmlFilename);
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    System.IO.File.Delete(strMsgFilename);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 11)
                                    {
                                        // Exchange upload through Client, preceded by a size
                                        // check.
                                        bool blStatus_SizeExceed;
                                        blStatus_SizeExceed = false;

                                        // Checking Attachments Size...
                                        try
                                        {
                                            string strSizeCheckFilename = tempFilename;

                                            strSizeCheckFilename = strSizeCheckFilename + "_TEMP_" + intFolderMonitor.ToString() + ".msg";
                                            // A Unicode MSG copy is saved only to measure the
                                            // size.
                                            message.Save(strSizeCheckFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                            FileInfo fileInfo = new FileInfo(strSizeCheckFilename);

                                            // 31457280 bytes is 30 × 1024 × 1024.
                                            if (fileInfo.Length >= 31457280)    // 30 Mb Maximum...
                                            {
                                                blStatus_SizeExceed = true;
                                            }

                                            System.IO.File.Delete(strSizeCheckFilename);
                                        }
                                        catch
                                        {
                                        }

                                        // Sending Attachments Separately for Oversized Messages...
                                        try
                                        {
                                            if (blStatus_SizeExceed == true)
                                            {
                                                // For an oversized message,
                                                // funAttachInboundEmails_MSG receives the MAPI copy,
                                                // the subject and the folder path, and both copies
                                                // then lose their attachments before the upload.
                                                funAttachInboundEmails_MSG(mapiMessage, message.Subject, folderPath);

                                                message.Attachments.Clear();
                                                mapiMessage.Attachments.Clear();
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        // Up to three attempts: blFlag is cleared at the start of
                                        // each pass and set again only by a failure, and the
                                        // fourth pass breaks out.
                                        bool blFlag = true;
                                        int intMonitor = 0;
                                        int intMonitorLimit = 3;
                                        while (blFlag == true)
                                        {
                                            blFlag = false;
                                            intMonitor = intMonitor + 1;
                                            if (intMonitor > intMonitorLimit)
                                            {
                                                break;
                                            }

                                            try
                                            {
                                                bool blRegularItem;
                                                // Message classes starting with IPM.Contact or
                                                // IPM.Appointment are not regular items, and a null
                                                // class counts as regular. IndexOf(...) != 0 means
                                                // the class does not start with the text.
                                                if ((mapiMessage.MessageClass == null) || (mapiMessage.MessageClass.IndexOf("IPM.Contact", 0) != 0))
                                                    blRegularItem = (mapiMessage.MessageClass == null) || (mapiMessage.MessageClass.IndexOf("IPM.Appointment", 0) != 0);
                                                else
                                                    blRegularItem = false;

                                                // Contacts and appointments are converted with TNEF
                                                // on before they are appended.
                                                if (blRegularItem == false)
                                                {
                                                    Aspose.Email.Mapi.MailConversionOptions options = new Aspose.Email.Mapi.MailConversionOptions();
                                                    options.ConvertAsTnef = true;
                                                    // ConvertAsTnef true keeps the item's MAPI
                                                    // properties in the converted message.
                                                    Aspose.Email.MailMessage tempMailMessage = mapiMessage.ToMailMessage(options);

                                                    try
                                                    {
                                                        // Body and subject are marked UTF-8; a failure to
                                                        // set them is ignored.
                                                        tempMailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                                                        tempMailMessage.SubjectEncoding = System.Text.Encoding.UTF8;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // Contacts and appointments are appended without
                                                    // increasing the migrated counter.
                                                    string tempMessageId = Client.AppendMessage(parentFolderCurrent.Uri, tempMailMessage);
                                                    try
                                                    {
                                                        // Each appended item is marked read, and a failure
                                                        // there does not count as an upload failure.
                                                        Client.SetReadFlag(tempMessageId, true);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    // Regular items are appended as they are and
                                                    // counted.
                                                    string tempMessageId = Client.AppendMessage(parentFolderCurrent.Uri, message);
                                                    try
                                                    {
                                                        Client.SetReadFlag(tempMessageId, true);
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    intMessageMigratedCounter++;
                                                }
                                            }
                                            catch (Exception exp)
                                            {
                                                // An "Unauthorized" error, or "Server Unavailable"
                                                // when uploadProtocol is 24, reconnects through
                                                // funReconnectOffice365, which can replace
                                                // parentFolderCurrent.
                                                if ((exp.Message.IndexOf("Unauthorized", 0) != -1) || ((exp.Message.IndexOf("Server Unavailable", 0) != -1) && (uploadProtocol == 24)))
                                                {
                                                    blFlag = true;
                                                    funReconnectOffice365(iSavingType, blOrginazationMigration, ref parentFolderCurrent, strOffice365Url, strOffice365UserId, strOffice365Password, strOffice365Domain, strOffice365Mailbox, strOffice365TenantId, strOffice365ClientId, strOffice365ClientSecret);
                                                }
                                                else
                                                {
                                                    blFlag = true;
                                                    // Any other error waits five seconds before the next
                                                    // attempt.
                                                    Thread.Sleep(5000);
                                                }
                                            }
                                        }
                                    }
                                    else if (iSavingType == 12)
                                    {
                                        // A checked folder's later mailbox files each get their
                                        // own MBOX file inside the folder's output folder.
                                        if (mboxWriter == null)
                                            mboxWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(folderPath + "\\" + Path.GetFileName(strTreePath) + ".mbox", false);
                                        // The writer opened above is named after the source file
                                        // plus .mbox in the output folder. Example: source
                                        // ...\Inbox gives D:\Out\Inbox.mbox. It is disposed when a
                                        // container entry ends, or after the loop for
                                        // single-message entries.
                                        mboxWriter.WriteMessage(message);
                                        intMessageMigratedCounter++;
                                    }
                                    else if (iSavingType == 16)    // Sending Data to Offline SIEVE...
                                    {
                                        // SIEVE output first writes a temporary EML, for example
                                        // tempFilename + "4_.eml" plus the SIEVE suffix for
                                        // message 4, to learn its size.
                                        string tempFilename_Write = tempFilename;
                                        tempFilename_Write = tempFilename_Write + intFolderMonitor.ToString() + "_" + ".eml" + cls_Variables.strExtention_SIEVE;
                                        if (System.IO.File.Exists(tempFilename_Write))
                                        {
                                            System.IO.File.Delete(tempFilename_Write);
                                        }
                                        message.Save(tempFilename_Write, Aspose.Email.SaveOptions.DefaultEml);
                                        if (System.IO.File.Exists(tempFilename_Write))
                                        {
                                            // The size of the temporary EML becomes part of the
                                            // final name.
                                            lngFileSize = new FileInfo(tempFilename_Write).Length;
                                            string strRealFilename = string.Empty;
                                            int intTempPos = strTreePath.LastIndexOf('\\');
                                            if (intTempPos != -1)
                                            {
                                                strRealFilename = strTreePath.Substring(intTempPos + 1);
                                                // Everything from the last dot of the source file
                                                // name on is dropped.
                                                intTempPos = strRealFilename.LastIndexOf('.');
                                                if (intTempPos != -1)
                                                    strRealFilename = strRealFilename.Substring(0, intTempPos);
                                            }
                                            string strFileName = string.Empty;
                                            string tempFilename_Value = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                            // The final name joins the counter, the subject name,
                                            // the source name without extension and the size.
                                            // Example: message 4, subject name Hello, source
                                            // ...\Inbox.mbox and 2048 bytes give
                                            // 4_Hello_Inbox_-2048.sieve.
                                            tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + "_" + strFileName + "_" + strRealFilename + "_-" + lngFileSize.ToString() + ".sieve";

                                            if (System.IO.File.Exists(tempFilename_Value) == true)
                                            {
                                                tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + "_" + strFileName + "_" + strRealFilename + "_-" + lngFileSize.ToString() + ".sieve";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value))
                                            {
                                                System.IO.File.Delete(tempFilename_Value);
                                            }
                                            else
                                            {
                                                // If the probe fails, the name keeps only the
                                                // counter and the size, for example 4_-2048.sieve.
                                                tempFilename_Value = folderPath + "\\" + intFolderMonitor.ToString() + "_-" + lngFileSize.ToString() + ".sieve";
                                            }

                                            // The copy overwrites an existing file, and then the
                                            // temporary file is removed.
                                            System.IO.File.Copy(tempFilename_Write, tempFilename_Value, true);
                                            System.IO.File.Delete(tempFilename_Write);

                                            intMessageMigratedCounter++;
                                        }
                                    }
                                    else if (iSavingType == 17)
                                    {
                                        // Saving Calendar Item...
                                        string strCalendarItemFilename = string.Empty;
                                        try
                                        {
                                            // Calendar output: each item is saved as ICS to
                                            // Calendar_N.vcs, cleaned, and appended to
                                            // Calendar.vcs, after which the single file is
                                            // deleted.
                                            strCalendarItemFilename = folderPath + "\\" + "Calendar_" + intFolderMonitor.ToString() + ".vcs";

                                            string strMessageFileName_Calendar = string.Empty;
                                            strMessageFileName_Calendar = folderPath + "\\" + "Calendar" + ".vcs";

                                            // An item that is not a calendar fails this cast, and
                                            // the message is skipped uncounted through the catch.
                                            Aspose.Email.Mapi.MapiCalendar calendarItem = (Aspose.Email.Mapi.MapiCalendar)mapiMessage.ToMapiMessageItem();

                                            if (calendarItem != null)
                                            {
                                                calendarItem.Save(strCalendarItemFilename, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);
                                                try
                                                {
                                                    byte[] bytes = System.IO.File.ReadAllBytes(strCalendarItemFilename);
                                                    string tempData = System.Text.Encoding.UTF8.GetString(bytes);
                                                    // Every occurrence of cls_Variables.strVCS_Garbage
                                                    // is removed before appending.
                                                    tempData = tempData.Replace(cls_Variables.strVCS_Garbage, "");

                                                    // Events after the first are preceded by a line
                                                    // break in the shared file.
                                                    if (System.IO.File.Exists(strMessageFileName_Calendar))     // Append New Event...
                                                        System.IO.File.AppendAllText(strMessageFileName_Calendar, "\r\n");
                                                    System.IO.File.AppendAllText(strMessageFileName_Calendar, tempData);

                                                    System.IO.File.Delete(strCalendarItemFilename);
                                                }
                                                catch
                                                {
                                                }
                                                intMessageMigratedCounter++;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 18)
                                    {
                                        // Saving Contact Item...
                                        string strContactItemFilename = string.Empty;
                                        try
                                        {
                                            // Contacts are gathered the same way as vCards into
                                            // Contacts.vcf.
                                            strContactItemFilename = folderPath + "\\" + "Contact_" + intFolderMonitor.ToString() + ".vcf";

                                            string strMessageFileName_Contacts;
                                            strMessageFileName_Contacts = folderPath + "\\" + "Contacts";
                                            strMessageFileName_Contacts = strMessageFileName_Contacts + ".vcf";

                                            // A failed cast skips the message, but here the
                                            // counter increases even when the conversion returns
                                            // null.
                                            Aspose.Email.Mapi.MapiContact contactItem = (Aspose.Email.Mapi.MapiContact)mapiMessage.ToMapiMessageItem();

                                            if (contactItem != null)
                                            {
                                                contactItem.Save(strContactItemFilename, Aspose.Email.Mapi.ContactSaveFormat.VCard);
                                                try
                                                {
                                                    byte[] bytes = System.IO.File.ReadAllBytes(strContactItemFilename);
                                                    string tempData = System.Text.Encoding.UTF8.GetString(bytes);

                                                    // Contacts after the first are preceded by a line
                                                    // break in the shared file.
                                                    if (System.IO.File.Exists(strMessageFileName_Contacts))     // Append New Contact...
                                                        System.IO.File.AppendAllText(strMessageFileName_Contacts, "\r\n");
                                                    System.IO.File.AppendAllText(strMessageFileName_Contacts, tempData);

                                                    System.IO.File.Delete(strContactItemFilename);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 19)
                                    {
                                        try
                                        {
                                            string strInfoFilename = string.Empty;
                                            // Message list: one text file per output folder.
                                            strInfoFilename = folderPath + "\\" + cls_Variables.strFileMessagesInfo_Name + ".txt";

                                            if (System.IO.File.Exists(strInfoFilename) == false)
                                            {
                                                // The header text is written in UTF-8 only when the
                                                // file is first created.
                                                System.IO.File.WriteAllText(strInfoFilename, cls_Variables.strFileMessagesInfo_Header, System.Text.Encoding.UTF8);
                                            }

                                            string tempMessageRecord = string.Empty;
                                            // Each message adds a line break and then the record
                                            // from funMessageRecord.
                                            tempMessageRecord = funMessageRecord(mapiMessage, message, folderPath);
                                            System.IO.File.AppendAllText(strInfoFilename, "\r\n");
                                            System.IO.File.AppendAllText(strInfoFilename, tempMessageRecord);

                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 20)    // Sending Data to TXT...
                                    {
                                        // TXT output saves an EML first and converts the copy
                                        // reloaded from it, then builds the header-and-HTML page
                                        // and converts it with Aspose.Words.
                                        string strEmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".eml";
                                        message.Save(strEmlFilename, Aspose.Email.SaveOptions.DefaultEml);
                                        try
                                        {
                                            // The reloaded copy, not message, supplies the header
                                            // fields and attachments below.
                                            Aspose.Email.MailMessage loadedMessage = Aspose.Email.MailMessage.Load(strEmlFilename);

                                            string strHtmlFilename = folderPath + "\\" + intFolderMonitor.ToString() + ".html";
                                            // The EML is deleted once its HTML rendering exists.
                                            loadedMessage.Save(strHtmlFilename, Aspose.Email.SaveOptions.DefaultHtml);
                                            if (System.IO.File.Exists(strEmlFilename))
                                            {
                                                System.IO.File.Delete(strEmlFilename);
                                            }

                                            byte[] bytes = System.IO.File.ReadAllBytes(strHtmlFilename);

                                            Aspose.Email.Mapi.MapiMessage tempMapiMessage;
                                            tempMapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(loadedMessage);

                                            string strAttachments;
                                            strAttachments = string.Empty;
                                            foreach (Aspose.Email.Mapi.MapiAttachment attachment in tempMapiMessage.Attachments)
                                            {
                                                string fileName;
                                                fileName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                {
                                                    fileName = attachment.LongFileName;
                                                }
                                                else if (attachment.DisplayName != null)
                                                {
                                                    fileName = attachment.DisplayName;
                                                }
                                                else if (attachment.FileName != null)
                                                {
                                                    fileName = attachment.FileName;
                                                }
                                                fileName = funAttachmentFileName(fileName);
                                                string tempLocalFilename = folderPath + "\\" + "Attachments";
                                                if (!System.IO.Directory.Exists(tempLocalFilename))
                                                {
                                                    System.IO.Directory.CreateDirectory(tempLocalFilename);
                                                }

                                                string targetFilePath = tempLocalFilename + "\\" + fileName;
                                                if (System.IO.File.Exists(targetFilePath))
                                                {
                                                    fileName = intFolderMonitor.ToString() + "_" + fileName;
                                                    targetFilePath = tempLocalFilename + "\\" + fileName;
                                                }
                                                attachment.Save(targetFilePath);

                                                if (fileName.Length > 0)
                                                {
                                                    strAttachments = strAttachments + fileName + "<br>";
                                                }
                                            }

                                            string strFontFamily = "Arial";
                                            string tempHTMLString = "<div style=\"font-family:" + strFontFamily + "\">";
                                            try
                                            {
                                                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + mapiMessage.DeliveryTime.ToString() + "<br>";
                                                else if (loadedMessage.Date.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "Date: " + loadedMessage.Date.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (loadedMessage.From.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "From:" + loadedMessage.From.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (loadedMessage.To.ToString().Length > 0)
                                                    tempHTMLString = tempHTMLString + "To:" + loadedMessage.To.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (loadedMessage.CC.Count > 0)
                                                    tempHTMLString = tempHTMLString + "CC:" + loadedMessage.CC.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (loadedMessage.Bcc.Count > 0)
                                                    tempHTMLString = tempHTMLString + "BCC:" + loadedMessage.Bcc.ToString() + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (loadedMessage.Subject.Length > 0)
                                                    tempHTMLString = tempHTMLString + "Subject: " + loadedMessage.Subject + "<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (strAttachments.Length > 0)
                                                tempHTMLString = tempHTMLString + "Attachments: " + strAttachments + "<br>";
                                            tempHTMLString = tempHTMLString + "\r\n";
                                            tempHTMLString = tempHTMLString + System.Text.Encoding.UTF8.GetString(bytes);
                                            tempHTMLString = tempHTMLString + "<br>";

                                            System.IO.File.WriteAllBytes(strHtmlFilename, System.Text.Encoding.UTF8.GetBytes(tempHTMLString));

                                            string strFileName = string.Empty;
                                            string tempFilename_Value_TXT = string.Empty;
                                            strFileName = funTempSubjectName(mapiMessage, loadedMessage, intFolderMonitor);
                                            tempFilename_Value_TXT = folderPath + "\\" + strFileName + ".txt";

                                            if (System.IO.File.Exists(tempFilename_Value_TXT) == true)
                                            {
                                                tempFilename_Value_TXT = folderPath + "\\" + strFileName + "_" + intFolderMonitor.ToString() + ".txt";
                                            }

                                            try
                                            {
                                                System.IO.File.Create(tempFilename_Value_TXT).Close();
                                            }
                                            catch
                                            {
                                            }

                                            if (System.IO.File.Exists(tempFilename_Value_TXT))
                                            {
                                                System.IO.File.Delete(tempFilename_Value_TXT);
                                            }
                                            else
                                            {
                                                tempFilename_Value_TXT = folderPath + "\\" + intFolderMonitor.ToString() + ".txt";
                                            }

                                            Aspose.Words.Document doc = new Aspose.Words.Document(strHtmlFilename);
                                            // The text file is written under the probed subject
                                            // name, and then the HTML is removed.
                                            doc.Save(tempFilename_Value_TXT, Aspose.Words.SaveFormat.Text);
                                            if (System.IO.File.Exists(strHtmlFilename))
                                            {
                                                System.IO.File.Delete(strHtmlFilename);
                                            }
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 21)    // Sending Data to IMAP...
                                    {
                                        // IMAP upload through Chilkat: a temporary EML,
                                        // tempFilename + "_TEMP_" + counter + ".eml", is loaded
                                        // into a Chilkat email and appended to folderPath.
                                        if (chk_Office365.Checked == true)
                                        {
                                            bool blSizeSupported = false;
                                            string strUploadFilename = string.Empty;
                                            try
                                            {
                                                strUploadFilename = tempFilename;
                                                strUploadFilename = strUploadFilename + "_TEMP_" + intFolderMonitor.ToString() + ".eml";
                                                // The file is kept until the upload loop ends,
                                                // because Chilkat reads the message from it.
                                                message.Save(strUploadFilename, Aspose.Email.SaveOptions.DefaultEml);
                                                FileInfo fileInfo = new FileInfo(strUploadFilename);

                                                // 26214400 bytes is 25 × 1024 × 1024, and messages
                                                // below it are uploaded.
                                                if (fileInfo.Length < 26214400)    // 25 Mb Maximum...
                                                {
                                                    blSizeSupported = true;
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            while (true)
                                            {
                                                bool blUploaded = true;
                                                try
                                                {
                                                    if (blSizeSupported == true)
                                                    {
                                                        Chilkat.Email chilkatEmail = new Chilkat.Email();
                                                        if (chilkatEmail.LoadEml(strUploadFilename))
                                                        {
                                                            // AppendMail reports failure by returning false,
                                                            // which leads to the Abort/Retry/Ignore prompt
                                                            // below.
                                                            blUploaded = clientImapTargetChilkat.AppendMail(folderPath, chilkatEmail);
                                                        }
                                                    }

                                                    if (blUploaded == true)
                                                    {
                                                        intMessageMigratedCounter++;
                                                        // The temporary file is deleted only after a
                                                        // successful append.
                                                        System.IO.File.Delete(strUploadFilename);
                                                        break;
                                                    }
                                                }
                                                catch
                                                {
                                                    blUploaded = false;
                                                }

                                                if (blUploaded == false)
                                                {
                                                    MessageBoxButtons buttons = MessageBoxButtons.AbortRetryIgnore;
                                                    DialogResult result;
                                                    // A failed upload asks the user what to do.
                                                    result = TopMostMessageBox.Show(cls_Connection.strMessage_RetryAbort, strSoftwareTitle, buttons);
                                                    if (result == System.Windows.Forms.DialogResult.Abort)
                                                    {
                                                        // Abort sets blSoftwareRegistered, which ends this
                                                        // message loop and skips the remaining entries.
                                                        blSoftwareRegistered = true;
                                                        break;
                                                    }
                                                    else if (result == System.Windows.Forms.DialogResult.Retry)
                                                    {
                                                        try
                                                        {
                                                            clientImapTargetChilkat.Disconnect();
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        try
                                                        {
                                                            // Retry reconnects to strHost_Target, logs in with
                                                            // the stored credentials and loops to try again.
                                                            bool bTemp = clientImapTargetChilkat.Connect(strHost_Target);
                                                            if (bTemp)
                                                            {
                                                                clientImapTargetChilkat.Login(strUserId_Target, strPassword_Target);
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Ignore deletes the temporary file and moves on to
                                                        // the next message.
                                                        System.IO.File.Delete(strUploadFilename);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else if (intImapLibrary == 0)
                                        {
                                            // The Aspose client takes the message object directly,
                                            // so the temporary file serves only the size check.
                                            bool blSizeSupported = false;
                                            try
                                            {
                                                string strUploadFilename = tempFilename;
                                                strUploadFilename = strUploadFilename + "_TEMP_" + intFolderMonitor.ToString() + ".eml";
                                                message.Save(strUploadFilename, Aspose.Email.SaveOptions.DefaultEml);
                                                FileInfo fileInfo = new FileInfo(strUploadFilename);

                                                if (fileInfo.Length < 26214400)    // 25 Mb Maximum...
                                                {
                                                    blSizeSupported = true;
                                                }

                                                // The size-check file is deleted at once.
                                                System.IO.File.Delete(strUploadFilename);
                                            }
                                            catch
                                            {
                                            }

                                            while (true)
                                            {
                                                try
                                                {
                                                    if (blSizeSupported == true)
                                                    {
                                                        // The message is appended to the folder built by the
                                                        // segment walk.
                                                        clientImapTarget.AppendMessage(folderPath, message);
                                                    }
                                                    intMessageMigratedCounter++;
                                                    break;
                                                }
                                                catch
                                                {
                                                    MessageBoxButtons buttons = MessageBoxButtons.AbortRetryIgnore;
                                                    DialogResult result;
                                                    result = TopMostMessageBox.Show(cls_Connection.strMessage_RetryAbort, strSoftwareTitle, buttons);
                                                    if (result == System.Windows.Forms.DialogResult.Abort)
                                                    {
                                                        blSoftwareRegistered = true;
                                                        break;
                                                    }
                                                    else if (result == System.Windows.Forms.DialogResult.Retry)
                                                    {
                                                        try
                                                        {
                                                            // Retry rebuilds the client with the stored target
                                                            // host, port and credentials and security set to
                                                            // Auto, then reselects folderPath. The new client
                                                            // replaces the parameter for the rest of this call.
                                                            clientImapTarget.Dispose();
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        try
                                                        {
                                                            clientImapTarget = new Aspose.Email.Clients.Imap.ImapClient(strHost_Target, intPort_Target, strUserId_Target, strPassword_Target);
                                                            clientImapTarget.SecurityOptions = Aspose.Email.Clients.SecurityOptions.Auto;
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        try
                                                        {
                                                            // Reselecting the folder is best effort; the append
                                                            // is then tried again.
                                                            clientImapTarget.SelectFolder(folderPath);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Ignore moves on without counting the message.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // MailBee upload from a temporary EML that is kept
                                            // until the loop ends.
                                            bool blSizeSupported = false;
                                            string strUploadFilename = tempFilename;
                                            try
                                            {
                                                strUploadFilename = strUploadFilename + "_TEMP_" + intFolderMonitor.ToString() + ".eml";
                                                message.Save(strUploadFilename, Aspose.Email.SaveOptions.DefaultEml);
                                                FileInfo fileInfo = new FileInfo(strUploadFilename);

                                                if (fileInfo.Length < 26214400)    // 25 Mb Maximum...
                                                {
                                                    blSizeSupported = true;
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            while (true)
                                            {
                                                bool blUploaded = true;
                                                try
                                                {
                                                    if (blSizeSupported == true)
                                                    {
                                                        MailBee.Mime.MailMessage mailBeeMessage = new MailBee.Mime.MailMessage();
                                                        // MailBee loads its own message object from the
                                                        // temporary EML.
                                                        if (mailBeeMessage.LoadMessage(strUploadFilename))
                                                        {
                                                            // The message is uploaded with the Seen flag and its
                                                            // own Date.
                                                            blUploaded = clientImapTargetMailBee.UploadMessage(mailBeeMessage, folderPath, MailBee.ImapMail.MessageFlagSet.SystemFlagsToString(MailBee.ImapMail.SystemMessageFlags.Seen), mailBeeMessage.Date);
                                                        }
                                                    }

                                                    if (blUploaded == true)
                                                    {
                                                        intMessageMigratedCounter++;
                                                        break;
                                                    }
                                                }
                                                catch (Exception exp)
                                                {
                                                    blUploaded = false;
                                                    // A "message too large" error keeps a copy of the
                                                    // temporary EML and moves on without asking.
                                                    if (exp.Message.IndexOf("message too large", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                                    {
                                                        // Keeping a Copy of the Rejected Message...
                                                        try
                                                        {
                                                            // The copy goes under strFailedMessagesPath plus the
                                                            // IMAP path, with slashes turned into backslashes.
                                                            // Example: Inbox/Work gives <failed
                                                            // path>\Inbox\Work.
                                                            string strFailedFolder = strFailedMessagesPath + "\\" + folderPath;
                                                            strFailedFolder = strFailedFolder.Replace('/', '\\');
                                                            try
                                                            {
                                                                if (!System.IO.Directory.Exists(strFailedFolder))
                                                                {
                                                                    System.IO.Directory.CreateDirectory(strFailedFolder);
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }

                                                            string strFileName = funTempSubjectName(mapiMessage, message, intFolderMonitor);
                                                            string strFailedFilename = strFailedFolder + "\\" + strFileName + ".eml";
                                                            try
                                                            {
                                                                // File.Copy does not overwrite, so a name already in
                                                                // use throws into the fallback below.
                                                                System.IO.File.Copy(strUploadFilename, strFailedFilename);
                                                            }
                                                            catch
                                                            {
                                                                // The fallback name is _TEMP_ and the counter, for
                                                                // example _TEMP_9.eml.
                                                                strFailedFilename = strFailedFolder + "\\" + "_TEMP_" + intFolderMonitor.ToString() + ".eml";
                                                                System.IO.File.Copy(strUploadFilename, strFailedFilename);
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        try
                                                        {
                                                            // Reconnects only if the link dropped, reselects
                                                            // folderPath and, with blEnableLog, logs to
                                                            // MailBeeLog.txt in the installation folder with a
                                                            // cap of 5242880 bytes (5 × 1024 × 1024).
                                                            if (clientImapTargetMailBee.IsConnected == false)
                                                            {
                                                                clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                                if (clientImapTargetMailBee.Connect(strHost_Target, intPort_Target))
                                                                {
                                                                    if (clientImapTargetMailBee.Login(strUserId_Target, strPassword_Target))
                                                                    {
                                                                        clientImapTargetMailBee.SelectFolder(folderPath);
                                                                        try
                                                                        {
                                                                            if (blEnableLog == true)
                                                                            {
                                                                                clientImapTargetMailBee.Log.Enabled = true;
                                                                                clientImapTargetMailBee.Log.Filename = strInstallationPath + "\\MailBeeLog.txt";
                                                                                clientImapTargetMailBee.Log.MaxSize = 5242880;
                                                                            }
                                                                        }
                                                                        catch
                                                                        {
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        // Leaves the retry loop at once; the prompt below is
                                                        // not shown for this error.
                                                        break;
                                                    }
                                                }

                                                if (blUploaded == false)
                                                {
                                                    MessageBoxButtons buttons = MessageBoxButtons.AbortRetryIgnore;
                                                    DialogResult result;
                                                    // Other failures ask the user. Abort stops
                                                    // everything, Retry always reconnects and tries
                                                    // again, and Ignore reconnects only when the link
                                                    // dropped and then moves on.
                                                    result = TopMostMessageBox.Show(cls_Connection.strMessage_RetryAbort, strSoftwareTitle, buttons);
                                                    if (result == System.Windows.Forms.DialogResult.Abort)
                                                    {
                                                        // The same stop flag as the other upload branches,
                                                        // so remaining messages and entries are skipped.
                                                        blSoftwareRegistered = true;
                                                        break;
                                                    }
                                                    else if (result == System.Windows.Forms.DialogResult.Retry)
                                                    {
                                                        try
                                                        {
                                                            clientImapTargetMailBee.Disconnect();
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        try
                                                        {
                                                            // A new client object is connected, logged in and
                                                            // pointed at folderPath before the upload is
                                                            // repeated.
                                                            clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                            if (clientImapTargetMailBee.Connect(strHost_Target, intPort_Target))
                                                            {
                                                                if (clientImapTargetMailBee.Login(strUserId_Target, strPassword_Target))
                                                                {
                                                                    clientImapTargetMailBee.SelectFolder(folderPath);
                                                                    try
                                                                    {
                                                                        if (blEnableLog == true)
                                                                        {
                                                                            clientImapTargetMailBee.Log.Enabled = true;
                                                                            clientImapTargetMailBee.Log.Filename = strInstallationPath + "\\MailBeeLog.txt";
                                                                            clientImapTargetMailBee.Log.MaxSize = 5242880;
                                                                        }
                                                                    }
                                                                    catch
                                                                    {
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Ignore keeps the connection usable for the next
                                                        // message but does not retry this one.
                                                        try
                                                        {
                                                            if (clientImapTargetMailBee.IsConnected == false)
                                                            {
                                                                clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                                if (clientImapTargetMailBee.Connect(strHost_Target, intPort_Target))
                                                                {
                                                                    if (clientImapTargetMailBee.Login(strUserId_Target, strPassword_Target))
                                                                    {
                                                                        clientImapTargetMailBee.SelectFolder(folderPath);
                                                                        try
                                                                        {
                                                                            if (blEnableLog == true)
                                                                            {
                                                                                clientImapTargetMailBee.Log.Enabled = true;
                                                                                clientImapTargetMailBee.Log.Filename = strInstallationPath + "\\MailBeeLog.txt";
                                                                                clientImapTargetMailBee.Log.MaxSize = 5242880;
                                                                            }
                                                                        }
                                                                        catch
                                                                        {
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        // Leaves the loop without counting this message.
                                                        break;
                                                    }
                                                }
                                            }

                                            try
                                            {
                                                // The temporary EML is removed whatever the outcome.
                                                System.IO.File.Delete(strUploadFilename);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else if (iSavingType == 22)    // Sending Data to OPIM MBOX...
                                    {
                                        // OPIM MBOX: the message is written on its own to a
                                        // temporary mbox, and its lines are then appended to
                                        // <output>\<last segment>.mbox.
                                        try
                                        {
                                            string tempFolderName = string.Empty;
                                            int intPos = folderPath.LastIndexOf('\\');
                                            if (intPos != -1)
                                            {
                                                tempFolderName = folderPath.Substring(intPos + 1);
                                            }

                                            string strTempMboxFilename = tempFilename;
                                            strTempMboxFilename = strTempMboxFilename + "_ErrorAttachment" + intFolderMonitor + ".mbox";
                                            // The temporary file is named tempFilename +
                                            // "_ErrorAttachment" + counter + ".mbox", and the
                                            // shared mboxWriter field is used for it.
                                            mboxWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(strTempMboxFilename, false);
                                            mboxWriter.WriteMessage(message);
                                            // The writer is disposed and cleared so the temporary
                                            // file is complete before it is read back.
                                            mboxWriter.Dispose();
                                            mboxWriter = null;

                                            string strTargetMboxFilename = folderPath + "\\" + tempFolderName + ".mbox";
                                            FileStream fileStreamTarget = null;
                                            StreamWriter streamWriterTarget = null;
                                            // A new target is created on the first message, and an
                                            // existing one is opened for append.
                                            if (System.IO.File.Exists(strTargetMboxFilename) == false)
                                            {
                                                fileStreamTarget = new FileStream(strTargetMboxFilename, FileMode.Create);
                                                streamWriterTarget = new StreamWriter(fileStreamTarget);
                                            }
                                            else
                                            {
                                                fileStreamTarget = new FileStream(strTargetMboxFilename, FileMode.Append);
                                                fileStreamTarget.Seek(0, SeekOrigin.End);
                                                streamWriterTarget = new StreamWriter(fileStreamTarget);
                                            }

                                            // The temporary mbox is read line by line with
                                            // StreamReader's default UTF-8 handling.
                                            StreamReader streamReaderTemp = new StreamReader(strTempMboxFilename);
                                            string strLine = string.Empty;
                                            while ((strLine = streamReaderTemp.ReadLine()) != null)
                                            {
                                                char chLineEnd = '\n';
                                                streamWriterTarget.Write(strLine);
                                                // ReadLine drops line endings, so every line is
                                                // rewritten ending in a single '\n', whatever the
                                                // temporary file used.
                                                streamWriterTarget.Write(chLineEnd);
                                            }
                                            streamReaderTemp.Close();
                                            streamWriterTarget.Close();
                                            // The temporary mbox is removed once its lines are in
                                            // the target.
                                            System.IO.File.Delete(strTempMboxFilename);
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 23)
                                    {
                                        try
                                        {
                                            // Message_N.html in the output folder is handed to
                                            // funSaveMessageAsDocument together with both forms of
                                            // the message.
                                            string strTargetFilename = folderPath + "\\" + "Message_" + intFolderMonitor.ToString() + ".html";
                                            funSaveMessageAsDocument(message, mapiMessage, strTargetFilename, folderPath);
                                            intMessageMigratedCounter++;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 24)
                                    {
                                        // Same as the Client upload above, but without the
                                        // reconnect step: any failure leads straight to the next
                                        // of the three attempts.
                                        bool blStatus_SizeExceed;
                                        blStatus_SizeExceed = false;

                                        // Checking Attachments Size...
                                        try
                                        {
                                            string strSizeCheckFilename = tempFilename;
                                            strSizeCheckFilename = strSizeCheckFilename + "_TEMP_" + intFolderMonitor.ToString() + ".msg";
                                            message.Save(strSizeCheckFilename, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                            FileInfo fileInfo = new FileInfo(strSizeCheckFilename);

                                            if (fileInfo.Length >= 31457280)    // 30 Mb Maximum...
                                            {
                                                blStatus_SizeExceed = true;
                                            }

                                            System.IO.File.Delete(strSizeCheckFilename);
                                        }
                                        catch
                                        {
                                        }

                                        // Sending Attachments Separately for Oversized Messages...
                                        try
                                        {
                                            if (blStatus_SizeExceed == true)
                                            {
                                                funAttachInboundEmails_MSG(mapiMessage, message.Subject, folderPath);

                                                message.Attachments.Clear();
                                                mapiMessage.Attachments.Clear();
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        bool blFlag = true;
                                        int intMonitor = 0;
                                        int intMonitorLimit = 3;
                                        while (blFlag == true)
                                        {
                                            blFlag = false;
                                            intMonitor = intMonitor + 1;
                                            if (intMonitor > intMonitorLimit)
                                            {
                                                break;
                                            }

                                            try
                                            {
                                                bool blRegularItem;
                                                // The same classification with the null case written
                                                // out: a null class is regular, and IPM.Contact or
                                                // IPM.Appointment prefixes are not.
                                                if ((mapiMessage.MessageClass == null) || (mapiMessage.MessageClass.IndexOf("IPM.Contact", 0) != 0))
                                                {
                                                    if (mapiMessage.MessageClass != null)
                                                        blRegularItem = (mapiMessage.MessageClass.IndexOf("IPM.Appointment", 0) != 0);
                                                    else
                                                        blRegularItem = true;
                                                }
                                                else
                                                {
                                                    blRegularItem = false;
                                                }

                                                if (blRegularItem == false)
                                                {
                                                    Aspose.Email.Mapi.MailConversionOptions options = new Aspose.Email.Mapi.MailConversionOptions();
                                                    options.ConvertAsTnef = true;
                                                    Aspose.Email.MailMessage tempMailMessage = mapiMessage.ToMailMessage(options);

                                                    try
                                                    {
                                                        tempMailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                                                        tempMailMessage.SubjectEncoding = System.Text.Encoding.UTF8;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // Contacts and appointments are appended as
                                                    // converted TNEF messages and are not counted.
                                                    string tempMessageId = Client.AppendMessage(parentFolderCurrent.Uri, tempMailMessage);
                                                    try
                                                    {
                                                        Client.SetReadFlag(tempMessageId, true);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    // Regular items are appended as they are and
                                                    // counted.
                                                    string tempMessageId = Client.AppendMessage(parentFolderCurrent.Uri, message);
                                                    try
                                                    {
                                                        Client.SetReadFlag(tempMessageId, true);
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    intMessageMigratedCounter++;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // Any failure simply sets up another attempt, up to
                                                // the limit of three.
                                                blFlag = true;
                                            }
                                        }
                                    }
                                }

                                // Removes the temporary EML from the From-body step, if one was
                                // written for this message.
                                if (File.Exists(strMessageFullPath))
                                {
                                    File.Delete(strMessageFullPath);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Advancing to the next message: in the hand-cutting path the next
                            // message is cut from streamReader; otherwise mboxrReader is asked for
                            // the next one.
                            if (blMessageRead == true)
                            {
                                // Reading Next Message Directly From Source File...
                                blMessageRead = false;
                                try
                                {
                                    // The temporary file of the message just written is closed and
                                    // deleted before the next one is cut.
                                    if (tempMboxFileStream != null)
                                    {
                                        tempMboxFileStream.Close();
                                        System.IO.File.Delete(tempMessageFilename);
                                    }
                                    mboxrReader.Dispose();
                                    // The temporary-file reader and the written message are
                                    // released; the source streamReader stays open.
                                    mboxrReader = null;
                                    mailMessage.Dispose();
                                    mailMessage = null;
                                }
                                catch
                                {
                                }

                                bool blBusyShown = false;
                                int intLinesRead = 0;
                                tempMessageFilename = tempFilename;
                                // The next temporary file is named with the new counter, so after
                                // message 8 the next cut goes to tempFilename\8.
                                tempMessageFilename = tempMessageFilename + "\\" + intFolderMonitor.ToString();
                                // Continuation: each line is appended to the temporary file at
                                // once instead of being kept in memory. The separator carried over
                                // from the last cut is written together with the first line read.
                                while ((tempLineReadData = streamReader.ReadLine()) != null)
                                {
                                    if (blSoftwareRegistered == true)
                                    {
                                        break;
                                    }

                                    intLinesRead++;
                                    // After 10000 lines in this cut, funSetBusyState(true) is
                                    // called once. The call after the loop resets the state even
                                    // when it was never set.
                                    if ((intLinesRead > 10000) && (blBusyShown == false))
                                    {
                                        blBusyShown = true;
                                        funSetBusyState(true);
                                    }

                                    // A separator ends a message only when something has been
                                    // written already. On an empty file it is just appended as the
                                    // new message's first line.
                                    if ((tempLineReadData.IndexOf("From ") == 0) || (tempLineReadData.IndexOf("From-") == 0))
                                    {
                                        lngFileSize = 0;
                                        try
                                        {
                                            // A missing file reads as size 0 through the catch.
                                            lngFileSize = new FileInfo(tempMessageFilename).Length;
                                        }
                                        catch
                                        {
                                        }

                                        if (lngFileSize > 0)
                                        {
                                            try
                                            {
                                                // The buffer is normally empty at this point, so
                                                // this writes a blank line that closes the message
                                                // before it is parsed. The separator then becomes
                                                // the carry-over for the next cut.
                                                using (StreamWriter streamWriter = new StreamWriter(tempMessageFilename, true, encodingLatin1))
                                                {
                                                    streamWriter.WriteLine(strMessageFullContent);
                                                }
                                                strMessageFullContent = tempLineReadData;
                                                strMessageFullContent += "\r\n";

                                                // The file is parsed as a one-message mbox first, as
                                                // in the first pass.
                                                tempMboxFileStream = new FileStream(tempMessageFilename, FileMode.Open, FileAccess.Read);
                                                mboxrReader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(tempMboxFileStream, false);
                                                mailMessage = mboxrReader.ReadNextMessage();
                                                if (mailMessage != null)
                                                {
                                                    blMessageRead = true;
                                                    break;
                                                }

                                                // Falls back to a single-message parse when the mbox
                                                // reader returns nothing.
                                                mailMessage = Aspose.Email.MailMessage.Load(tempMessageFilename);
                                                if (mailMessage != null)
                                                {
                                                    blMessageRead = true;
                                                    break;
                                                }

                                                // A file that yields no message is closed and
                                                // deleted, and writing goes on into a new file of
                                                // the same name.
                                                if (tempMboxFileStream != null)
                                                {
                                                    tempMboxFileStream.Close();
                                                    System.IO.File.Delete(tempMessageFilename);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }

                                    // WriteLine adds a line end after the text, so each source
                                    // line lands on its own line in the Latin-1 file.
                                    strMessageFullContent += tempLineReadData;
                                    using (StreamWriter streamWriter = new StreamWriter(tempMessageFilename, true, encodingLatin1))
                                    {
                                        streamWriter.WriteLine(strMessageFullContent);
                                    }
                                    strMessageFullContent = "";
                                }

                                // Clears the busy state whether or not it was set during this cut.
                                funSetBusyState(false);
                                long lngTempLength = 0;
                                try
                                {
                                    lngTempLength = new FileInfo(tempMessageFilename).Length;
                                }
                                catch
                                {
                                }

                                // At the end of the source, a non-empty temporary file that has
                                // not been parsed yet holds the last message.
                                if ((tempLineReadData == null) && (lngTempLength > 0) && (blMessageRead == false))
                                {
                                    strMessageFullContent = string.Empty;
                                    // The last message is parsed the same two ways as the others.
                                    tempMboxFileStream = new FileStream(tempMessageFilename, FileMode.Open, FileAccess.Read);
                                    mboxrReader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(tempMboxFileStream, false);
                                    mailMessage = mboxrReader.ReadNextMessage();
                                    if (mailMessage != null)
                                    {
                                        blMessageRead = true;
                                    }
                                    else
                                    {
                                        mailMessage = Aspose.Email.MailMessage.Load(tempMessageFilename);
                                        if (mailMessage != null)
                                        {
                                            blMessageRead = true;
                                        }
                                    }
                                }
                                else if ((tempLineReadData == null) && (strMessageFullContent.Length == 0))
                                {
                                    // Nothing is left to read: the null message ends the while
                                    // loop, and the source is closed.
                                    mailMessage = null;
                                    streamReader.Close();
                                    streamReader = null;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Container files read with mboxrReader advance here, and a
                                    // null result ends the loop. A throw is retried once; a second
                                    // throw leaves the loop through the entry's catch.
                                    mailMessage = mboxrReader.ReadNextMessage();
                                }
                                catch
                                {
                                    mailMessage = mboxrReader.ReadNextMessage();
                                }
                            }
                        }

                        // Resetting For Next Messages...
                        try
                        {
                            // End of entry: the mbox reader, BinaryReader and source stream are
                            // closed together because they share the stream, and then any
                            // hand-cutting StreamReader.
                            if (mboxrReader != null)
                            {
                                mboxrReader.Dispose();
                                binReader.Close();
                                // fileReader is cleared so a later pass cannot close it twice.
                                fileReader.Close();
                                fileReader = null;
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (streamReader != null)
                            {
                                streamReader.Close();
                                streamReader = null;
                            }
                        }
                        catch
                        {
                        }

                        // A container entry closes the per-file writer of type 12, so the next
                        // entry starts a new MBOX file.
                        if (blFolderExact == true)
                        {
                            if ((iSavingType == 12) && (mboxWriter != null))
                            {
                                if (mboxWriter != null)
                                {
                                    mboxWriter.Dispose();
                                    mboxWriter = null;
                                }
                            }
                        }

                        // Each container entry reports its path and the running migrated count
                        // through func_Report_NameCheck.
                        if (blFolderExact == true)
                        {
                            try
                            {
                                string strReportLine = "Resetting To-" + strTreePath;
                                func_Report_NameCheck(strReportLine);
                                // The count is the running value of intMessageMigratedCounter, not
                                // this entry's count alone, unless the entry reset it.
                                strReportLine = "Total Messages From Above Folder" + " - " + intMessageMigratedCounter.ToString();
                                func_Report_NameCheck(strReportLine);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // After the loop, when the last entry was a single message, the type 12 writer
                    // is closed and one report names that entry's parent folder.
                    if (blFolderExact == false)
                    {
                        if ((iSavingType == 12) && (mboxWriter != null))
                        {
                            if (mboxWriter != null)
                            {
                                mboxWriter.Dispose();
                                mboxWriter = null;
                            }
                        }
                    }

                    if (blFolderExact == false)
                    {
                        int iPos = strTreePath.LastIndexOf('\\');
                        string strFolderParent = strTreePath;
                        if (iPos != -1)
                        {
                            // Example: a last entry D:\Mail\Inbox\msgs\a.eml reports
                            // D:\Mail\Inbox\msgs.
                            strFolderParent = strTreePath.Substring(0, iPos);
                        }

                        string strReportLine = "Resetting To-" + strFolderParent;
                        func_Report_NameCheck(strReportLine);
                        strReportLine = "Total Messages From Above Folder" + " - " + intMessageMigratedCounter.ToString();
                        func_Report_NameCheck(strReportLine);
                    }
                }
                catch
                {
                }
            }
            catch
            {// Continue...
            }
        }

        /// <summary>
        /// Reduces an attachment name to its last path segment so that every save lands inside the
        /// folder it is joined to. Null or empty input comes back unchanged, and the text after the
        /// last '\' or '/' is kept. Examples: "..\docs\a.pdf" gives "a.pdf", and "x/.." gives an
        /// empty string. The page builders add no link for an empty result.
        /// </summary>
        private static string funAttachmentFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            // Both separators are searched, so names written with either style are cut.
            int intPos = fileName.LastIndexOfAny(new char[] { '\\', '/' });
            if (intPos != -1)
            {
                fileName = fileName.Substring(intPos + 1);
            }
            // A bare "." or ".." would point at the folder itself or its parent, so it is replaced
            // by an empty name.
            if ((fileName == ".") || (fileName == ".."))
            {
                fileName = string.Empty;
            }
            return fileName;
        }
    }
}
