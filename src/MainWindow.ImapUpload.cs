/*
 * Uploads every file in srcMboxFiles, found under strSourceDirectory, to an IMAP target and then
 * reports the outcome. One of three IMAP clients is opened first: a Chilkat client over SSL when
 * the Office 365 box is checked, otherwise an Aspose or a MailBee client chosen by intImapLibrary.
 * Each client may first delete the target folder named in txtDestinationAccount. For each file,
 * the path below the source directory is turned into a target folder name, and that name, the file
 * and the open client are passed to ReadFolderStructure with importing type 21. After the loop the
 * client is closed, and result and log texts are chosen by uploadProtocol and blCancelRequested.
 * KillEntireApplication is called, then the result is shown, followed by an optional notice and
 * the migration report if that file exists.
 */
namespace PSTConverterWizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Diagnostics;
    using Chilkat;
    using MailBee.ImapMail;
    using Domino;
    using Aspose.Email.Clients;
    using Aspose.Email.Clients.Imap;
    using Aspose.Email;
    using Aspose.Email.Clients.Exchange;
    using Aspose.Email.Clients.Exchange.WebService;
    using System.Resources;


    public partial class MainWindow : Form
    {
        /// <summary>
        /// Takes no arguments and works from form state and fields shared with ReadFolderStructure:
        /// checkboxes, the destination text box, the target host, port and credentials. An
        /// exception escaping the per-file handling reaches the outer catch, which shows its
        /// message and calls KillEntireApplication instead of rethrowing.
        /// </summary>
        private void Open365BackupFile()
        {
            try
            {
                // The directory length is captured once so each file path can be cut to the part
                // below the directory; the + 1 skips the backslash after it. Example: with source
                // "C:\Mail" (length 7), the file "C:\Mail\Work\Inbox" gives "Work\Inbox".
                int intSourceLength = strSourceDirectory.Length;

                Chilkat.Imap chilkatImap = null;
                Aspose.Email.Clients.Imap.ImapClient asposeImapClient = null;
                MailBee.ImapMail.Imap mailBeeImap = new MailBee.ImapMail.Imap();
                // Only the Chilkat path sets and reads this flag. It becomes false when connect or
                // login fails, which later sends each file to the warning branch instead of the
                // upload.
                bool isLoggedIn = true;

                if (chk_Office365.Checked)
                {
                    try
                    {
                        chilkatImap = new Chilkat.Imap();

                        // If unlocking returns false or throws, an error box is shown and the
                        // method returns before any connection or upload.
                        bool isUnlocked = chilkatImap.UnlockComponent(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(22560));
                        if (isUnlocked == false)
                        {
                            MessageBox.Show(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(22615), strSoftwareTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    catch
                    {
                        MessageBox.Show(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(22615), strSoftwareTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // SSL and the port are set before Connect so the connection is opened with
                    // them.
                    chilkatImap.Ssl = true;
                    chilkatImap.Port = intPort_Target;

                    bool isConnected = chilkatImap.Connect(strHost_Target);

                    if (isConnected == true)
                    {
                        // A failed login leaves isLoggedIn false. A failed connect sets it false
                        // in the else branch below.
                        isLoggedIn = chilkatImap.Login(strUserId_Target, strPassword_Target);
                        if (isLoggedIn == true)
                        {
                            /////Delete folder if it exists
                            try
                            {
                                // Any error from deleting is ignored and the upload goes on.
                                if (chk_DeleteTargetFolder.Checked)
                                {
                                    chilkatImap.DeleteMailbox(txtDestinationAccount.Text);
                                }
                            }
                            catch { }
                        }
                    }
                    else
                        isLoggedIn = false;
                }
                else
                {
                    if (intImapLibrary == 0)
                    {
                        // The Aspose client takes host, port and credentials in its constructor,
                        // and no separate connect call is made here. The timeout is set before the
                        // client's first use by DeleteFolder or ReadFolderStructure.
                        asposeImapClient = new Aspose.Email.Clients.Imap.ImapClient(strHost_Target, intPort_Target, strUserId_Target, strPassword_Target);
                        asposeImapClient.Timeout = 400000;


                        /////Delete folder if it exists
                        try
                        {
                            if (chk_DeleteTargetFolder.Checked)
                                asposeImapClient.DeleteFolder(txtDestinationAccount.Text);
                        }
                        catch { }
                    }
                    else
                    {
                        // Folder deletion and logging are set up only when both connect and login
                        // succeed. If either fails, the client is still passed to
                        // ReadFolderStructure for every file.
                        mailBeeImap = new MailBee.ImapMail.Imap();

                        if (mailBeeImap.Connect(strHost_Target, intPort_Target))						// Connect
                        {
                            if (mailBeeImap.Login(strUserId_Target, strPassword_Target) == true)
                            {

                                /////Delete folder if it exists
                                if (chk_DeleteTargetFolder.Checked)
                                {
                                    // Unlike the other two delete calls, this one has no try of
                                    // its own, so an exception here reaches the outer catch, which
                                    // shows the message and calls KillEntireApplication.
                                    mailBeeImap.DeleteFolder(txtDestinationAccount.Text);
                                }

                                //// debug
                                try
                                {
                                    // Logging is turned on only when blEnableLog is set. The log
                                    // file sits under strInstallationPath with a size cap of
                                    // 5242880, which is 5 × 1024 × 1024.
                                    if (blEnableLog == true)
                                    {
                                        mailBeeImap.Log.Enabled = true;
                                        mailBeeImap.Log.Filename = strInstallationPath + A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25718);
                                        mailBeeImap.Log.MaxSize = 5242880;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                // Each file is handled on its own. An exception for any file shows its message,
                // calls KillEntireApplication and returns, so the remaining files, the client
                // close and the result messages are all skipped.
                for (int counter = 0; counter < srcMboxFiles.Count; counter++)
                {
                    try
                    {
                        var strExportingUserName = txtDestinationAccount.Text;
                        string strParentFolder = string.Empty;

                        // When the target folder is deleted, the user-name prefix is dropped, so
                        // the folder name becomes the joiner followed by the parent path.
                        if (chk_DeleteTargetFolder.Checked)
                        {
                            strExportingUserName = string.Empty;
                        }

                        // Cancellation is checked here once per file, before any work is done for
                        // that file.
                        if (blCancelRequested == true)
                            break;

                        strParentFolder = string.Empty;
                        string strTemp = srcMboxFiles[counter].Substring(intSourceLength + 1);

                        // Only paths longer than 4 characters are tested, so Substring never gets
                        // a negative start. Only the final four characters are removed.
                        if (strTemp.Length > 4)
                        {
                            string strExt = strTemp.Substring(strTemp.Length - 4, 4);
                            if (strExt == A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(5163))
                                strTemp = strTemp.Substring(0, strTemp.Length - 4);
                        }

                        // The value found here only decides whether the block below runs and is
                        // not used after that. The block runs when either the source directory or
                        // the file path contains a backslash.
                        int indexOfSeparator = strSourceDirectory.LastIndexOf('\\');
                        if (indexOfSeparator == -1)
                            indexOfSeparator = srcMboxFiles[counter].LastIndexOf('\\');

                        if (indexOfSeparator != -1)
                        {
                            int index = srcMboxFiles[counter].LastIndexOf('\\');
                            if (index != -1)
                            {
                                // strCurrentFolderName gets only the text after the last backslash
                                // of the full path, not the whole relative path.
                                var strSourceSubFolder = srcMboxFiles[counter].Substring(index + 1);
                                var strToBeAppended = strSourceSubFolder;

                                /////support for 40 charaters in labels
                                if (strToBeAppended.Length > 40)
                                {
                                    strToBeAppended = strToBeAppended.Remove(0, strToBeAppended.Length - 40);
                                    strToBeAppended = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(5610) + strToBeAppended;
                                }
                                strCurrentFolderName = strToBeAppended;
                            }
                            strTemp = strTemp.Replace(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25735), A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(5076));

                            // Splits strTemp at each backslash and rejoins the pieces with the
                            // joiner that is trimmed below. Example: "Work\Projects\Inbox" yields
                            // "Work", then "Projects", then "Inbox" with the joiner between them.
                            // The loop ends because each pass removes text up to and including one
                            // backslash.
                            while (true)
                            {
                                var index2 = strTemp.IndexOf('\\');
                                if (index2 != -1)
                                {
                                    string subString = strTemp.Substring(0, index2);
                                    strParentFolder = strParentFolder + subString + A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(21765);
                                    strTemp = strTemp.Remove(0, index2 + 1);
                                }
                                else
                                {
                                    strParentFolder += strTemp;
                                    break;
                                }
                            }
                        }
                        // A relative path ending in a backslash leaves a trailing joiner after the
                        // last pass. Only one such character is removed.
                        if (strParentFolder.Substring(strParentFolder.Length - 1) == A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(21765))
                        {
                            strParentFolder = strParentFolder.Remove(strParentFolder.Length - 1);
                        }

                        string strExportingFolderName = string.Empty;
                        // For uploadProtocol 29 the folder name stays empty. Otherwise
                        // blAlternativeSeparator picks the joiner placed between the user name and
                        // the parent path.
                        if (uploadProtocol != 29)
                        {
                            if (blAlternativeSeparator == true)
                            {
                                strExportingFolderName = strExportingUserName
                                    + A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(24770) + strParentFolder;
                            }
                            else
                                strExportingFolderName = strExportingUserName
                                    + A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(21765) + strParentFolder;
                        }

                        if (chk_Office365.Checked)
                        {
                            if (isLoggedIn == true)
                            {
                                // chilkatImap_Target and strCurrentUploadFile are set as shared
                                // state before ReadFolderStructure runs for this file.
                                chilkatImap_Target = chilkatImap;
                                strCurrentUploadFile = srcMboxFiles[counter];
                                /////read folders recursively and transfer mails to IMAP
                                int intImportingType = 21;		//  To IMAP account
                                // The Office 365 call passes the Chilkat client and null for the
                                // Aspose and MailBee slots. The call in the else branch does the
                                // reverse.
                                ReadFolderStructure(intImportingType, null, strExportingFolderName, srcMboxFiles[counter]
                                    , string.Empty, office365Folder_Target, null, chilkatImap, null);
                            }
                            else
                            {
                                MessageBoxButtons buttons = MessageBoxButtons.OK;
                                // On a failed Chilkat login, protocols 13, 28, 15, 29, 30 and 27
                                // each show a warning, and 13, 28 and 15 also start a process.
                                // Other protocol values show nothing. In every case
                                // KillEntireApplication is called and the method returns without
                                // closing the client or showing the result.
                                if ((uploadProtocol == 13) || (uploadProtocol == 28))
                                {
                                    string url = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(23180);
                                    MessageBox.Show(url, strSoftwareTitle, buttons, MessageBoxIcon.Warning);
                                    Process.Start(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(23646));
                                }
                                else if (uploadProtocol == 15)
                                {
                                    System.Windows.Forms.MessageBox.Show(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(23745), strSoftwareTitle, buttons, MessageBoxIcon.Warning);
                                    Process.Start(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(24251));
                                }

                                else if ((uploadProtocol == 29) || (uploadProtocol == 30) || (uploadProtocol == 27))
                                {
                                    MessageBox.Show(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(24372), strSoftwareTitle, buttons, MessageBoxIcon.Warning);
                                }
                                ////////////Kill the current application

                                KillEntireApplication();

                                // Lets exit the application
                                return;
                            }
                        }
                        else
                        {
                            strCurrentUploadFile = srcMboxFiles[counter];
                            /////read folders recursively and transfer mails to IMAP
                            int intImportingType = 21;			//// To IMAP account

                            // Both asposeImapClient and mailBeeImap are passed. asposeImapClient
                            // is null when the MailBee library is chosen.
                            ReadFolderStructure(intImportingType, null,
                                strExportingFolderName,
                                srcMboxFiles[counter],
                                string.Empty, office365Folder_Target, asposeImapClient,
                                null, mailBeeImap);
                        }

                    }
                    catch (Exception exep)
                    {
                        // The per-file catch ends the whole run, not just this file.
                        System.Windows.Forms.MessageBox.Show(exep.Message);
                        KillEntireApplication(); return;
                    }
                }

                ////////////Close IMAP client
                if (chk_Office365.Checked)
                {
                    // Close errors are ignored. The Aspose client is disposed and the MailBee
                    // client is disconnected, each matching how it was chosen above.
                    try
                    {
                        chilkatImap.Disconnect();
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        if (intImapLibrary == 0)
                            asposeImapClient.Dispose();
                        else
                        {
                            mailBeeImap.Disconnect();
                        }
                    }
                    catch { }
                }

                // The trimmed destination is appended to the result and log texts. It is cleared
                // when the delete option is set, so those texts then end with an empty id.
                var strDestEmailID = txtDestinationAccount.Text.Trim();
                string strResult;
                if (chk_DeleteTargetFolder.Checked)
                {
                    strDestEmailID = "";

                    // The base text is chosen by blCancelRequested and then extended with a
                    // protocol-specific suffix. Protocols other than 13, 28, 15, 29, 30 and 27 get
                    // only the base text.
                    if (blCancelRequested == true)
                        strResult = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25079);
                    else
                        strResult = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25118);

                    if (uploadProtocol == 13)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25746) + strDestEmailID;
                    else if (uploadProtocol == 28)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25910) + strDestEmailID;
                    else if (uploadProtocol == 15)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(26078) + strDestEmailID;
                    else if (uploadProtocol == 29)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(26242) + strDestEmailID;
                    else if (uploadProtocol == 30)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(26414) + strDestEmailID;
                    else if (uploadProtocol == 27)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(26598) + strDestEmailID;
                }
                else
                {
                    if (blCancelRequested == true)
                        strResult = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25079);
                    else
                        strResult = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25118);

                    if (uploadProtocol == 13)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(26750) + strDestEmailID;
                    else if (uploadProtocol == 28)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(26882) + strDestEmailID;
                    else if (uploadProtocol == 15)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27018) + strDestEmailID;
                    else if (uploadProtocol == 29)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27150) + strDestEmailID;
                    else if (uploadProtocol == 30)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27290) + strDestEmailID;
                    else if (uploadProtocol == 27)
                        strResult += A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27442) + strDestEmailID;
                }

                try
                {
                    string strLogText = string.Empty;
                    // For protocols outside the listed six, the log text stays empty but is still
                    // written.
                    if (uploadProtocol == 13)
                        strLogText = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27561) + strDestEmailID;
                    else if (uploadProtocol == 28)
                        strLogText = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27592) + strDestEmailID;
                    else if (uploadProtocol == 15)
                        strLogText = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27627) + strDestEmailID;
                    else if (uploadProtocol == 29)
                        strLogText = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27658) + strDestEmailID;
                    else if (uploadProtocol == 30)
                        strLogText = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27697) + strDestEmailID;
                    else if (uploadProtocol == 27)
                        strLogText = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(27748) + strDestEmailID;

                    WriteLogEntry(strLogText);

                    // A second log entry, chosen by blCancelRequested, follows the first. Any
                    // failure while logging is ignored.
                    if (blCancelRequested == true)
                        WriteLogEntry(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25293));
                    else
                        WriteLogEntry(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25348));
                }
                catch { }

                // KillEntireApplication is called before the result boxes are shown and the report
                // is opened.
                KillEntireApplication();
                // TopMostMessageBox is used for the result and for the optional notice.
                MainWindow.TopMostMessageBox.Show(strResult, strSoftwareTitle);

                if (blShowExtraNotice == true)
                {
                    strResult = A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25433);
                    MainWindow.TopMostMessageBox.Show(strResult, strSoftwareTitle);
                }

                // The migration report path is built under strInstallationPath, and the report is
                // opened through Process.Start only if the file exists.
                var strMigrationReport = strInstallationPath + A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(3392);
                if (System.IO.File.Exists(strMigrationReport))
                    Process.Start(A.c558d8292d86b6fda60e00ce44f3eb495.c2eedb568a0455d5468aea9a861f85119(25693), strMigrationReport);
            }
            catch (Exception exep)
            {
                // Catches anything that escapes setup, closing, result building or the final
                // steps, shows its message and calls KillEntireApplication.
                System.Windows.Forms.MessageBox.Show(exep.Message);
                KillEntireApplication();
            }
        }
    }
}
