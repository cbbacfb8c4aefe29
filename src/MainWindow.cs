/*
 * Handles several wizard actions: cancelling, opening the Buy Now link, building the destination
 * tree, collecting checked source paths, and first-time setup on load. Cancel reads the
 * folder-display thread field oDisplayFolders. If that thread exists, the user gets a warning.
 * Otherwise the user is asked to confirm, and a Yes moves the shared step counter back.
 * GetCheckedFoldersList walks the tree recursively and turns each checked node into a file-system
 * path. The load handler builds strTempPath, then runs InitializeSettings, InitializeControls and
 * the certificate handler setup in that order.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Windows.Forms;

namespace PSTConverterWizard
{
    /// <summary>
    /// Main window of the wizard: builds the user interface and handles its controls.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// this method shows alert confirmation of cancel migration operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // A non-null worker field means folder display has started, so cancel only shows a
            // warning and never asks the user to confirm.
            if (oDisplayFolders != null)
            {
                // The worker is suspended only while it is alive, so it makes no progress while
                // the modal warning is open; it is resumed after OK closes the box.
                if (oDisplayFolders != null)
                    if (oDisplayFolders.IsAlive) oDisplayFolders.Suspend();
                string strMessage = A.GetTranslation("Alert02");
                var strbutton = MessageBoxButtons.OK;
                MessageBox.Show(strMessage, strmsgTitle, strbutton, MessageBoxIcon.Warning);
                if (oDisplayFolders != null)
                    if (oDisplayFolders.IsAlive) oDisplayFolders.Resume();
            }
            else
            {
                string strMessage = A.GetTranslation("Alert17");
                var strbutton = MessageBoxButtons.YesNo;
                DialogResult result = MessageBox.Show(strMessage, strmsgTitle, strbutton, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // Yes steps the wizard back one stage: for example, count 3 becomes 2 and
                    // HighlightProcessWord(2) is called. No leaves count unchanged.
                    count = count - 1;
                    HighlightProcessWord(count);
                }
            }
        }

        /// <summary>
        /// this method opens Buy Now page to allow user to procure any product of our tool set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LblBuyNow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The text for key L122 is passed to Process.Start, so the value of that key decides
            // what gets opened.
            Process.Start(new ProcessStartInfo(A.GetTranslation("L122")));
        }

        /// <summary>
        /// this method populates the destination location: a machine root node holding
        /// one folder node with a dummy child, then refreshes the display on the UI thread.
        /// </summary>
        private void CreateGoogleFolderTree()
        {
            // Each call replaces GoogleNode with a new root that uses image index 0 whether
            // selected or not.
            GoogleNode = new TreeNode(Environment.MachineName, 0, 0);

            TreeNode FolderNode;

            FolderNode = new TreeNode(txtDestinationAccount.Text, 2, 2);
            // The Tag keeps the account text so later handlers can read it from the node itself.
            FolderNode.Tag = txtDestinationAccount.Text;

            // The placeholder child makes the node show an expand marker before any real children
            // are loaded.
            FolderNode.Nodes.Add("Dummy");

            GoogleNode.Nodes.Add(FolderNode);
            // Invoke waits until DisplayGoogleFolderTree has run on the UI thread, so this method
            // can be called from a worker thread once the window handle exists.
            this.Invoke(new MethodInvoker(DisplayGoogleFolderTree));

        }

        #region GetCheckedFoldersList
        /// <summary>
        /// this method returns list of checked folders in the list view for the user to perform
        /// migration operation on the folders selected from the folder display/preview section.
        /// </summary>
        /// <param name="tnc"></param>
        private List<string> GetCheckedFoldersList(TreeNodeCollection tnc)
        {
            // Results come out depth-first: a checked node's entry comes before the entries of its
            // descendants.
            List<string> CheckedList = new List<string>();
            if (tnc != null)
            {
                foreach (TreeNode cNode in tnc)
                {
                    if (cNode.Checked)
                    {
                        FileAttributes attr = FileAttributes.Normal;
                        string strSourceFolder = cNode.FullPath;
                        // FullPath is used as it is when it names an existing file or directory;
                        // otherwise the path is rebuilt from the node Names.
                        if (!System.IO.File.Exists(strSourceFolder) && !System.IO.Directory.Exists(strSourceFolder))
                        {
                            string strTempFolder;
                            List<string> lst = new List<string>();
                            lst.Clear();
                            // Names are collected from the leaf up and then read backwards. For a
                            // node C under B under A, lst is [C,B,A], and the loop from i=2 down
                            // to 0 builds A, then B, then C.
                            lst.Add(cNode.Name);
                            TreeNode tn;
                            tn = cNode.Parent;

                            while (tn != null)
                            {
                                lst.Add(tn.Name);
                                tn = tn.Parent;
                            }

                            strSourceFolder = string.Empty;
                            for (int i = lst.Count - 1; i >= 0; i--)
                            {
                                strTempFolder = lst[i];
                                strSourceFolder = strSourceFolder + strTempFolder;
                                // For each segment except the last one that is not an existing
                                // directory, the L22 text is added if that variant exists as a
                                // directory; the L11 text then follows every segment except the
                                // last.
                                if (!(System.IO.Directory.Exists(strSourceFolder) || i == 0))
                                {
                                    string strAppend = strSourceFolder + A.GetTranslation("L22");
                                    if (System.IO.Directory.Exists(strAppend)) strSourceFolder = strSourceFolder + A.GetTranslation("L22");
                                }
                                if (i != 0) strSourceFolder = strSourceFolder + A.GetTranslation("L11");
                            }

                            if (System.IO.Directory.Exists(strSourceFolder))
                            {
                                attr = System.IO.File.GetAttributes(strSourceFolder);
                            }
                            else if (System.IO.File.Exists(strSourceFolder))
                            {
                                attr = System.IO.File.GetAttributes(strSourceFolder);
                            }
                            else
                            {
                                // In the second attempt, L22 is appended only when both the plain
                                // and the appended directory exist, and never after the last
                                // segment.
                                strSourceFolder = string.Empty;
                                for (int i = lst.Count - 1; i >= 0; i--)
                                {
                                    strTempFolder = lst[i];
                                    strSourceFolder = strSourceFolder + strTempFolder;
                                    string strAppend = strSourceFolder + A.GetTranslation("L22");
                                    if (System.IO.Directory.Exists(strSourceFolder) && System.IO.Directory.Exists(strAppend))
                                    {
                                        if (i != 0) strSourceFolder = strSourceFolder + A.GetTranslation("L22");
                                    }
                                    if (i != 0) strSourceFolder = strSourceFolder + A.GetTranslation("L11");
                                }
                                // If neither attempt resolves to a directory, attr stays Normal,
                                // so the rebuilt path is handled as a non-directory below.
                                if (System.IO.Directory.Exists(strSourceFolder)) attr = System.IO.File.GetAttributes(strSourceFolder);
                            }
                        }
                        else
                        {
                            // In this branch strSourceFolder keeps the original FullPath, and that
                            // is the value added to the list.
                            attr = System.IO.File.GetAttributes(cNode.FullPath);
                        }
                        // A non-directory whose lowercased path ends with the L35, L26 or L43
                        // text, or starts with the L35 text, is added directly. Any other path is
                        // added only if IsValidFolder returns true, and an exception from that
                        // call counts as false.
                        if ((attr & System.IO.FileAttributes.Directory) != System.IO.FileAttributes.Directory)
                        {
                            string strSourceM = strSourceFolder;
                            if (!strSourceM.ToLower().EndsWith(A.GetTranslation("L35")) && !strSourceM.ToLower().EndsWith(A.GetTranslation("L26")) && !strSourceM.ToLower().EndsWith(A.GetTranslation("L43")) && !strSourceM.ToLower().StartsWith(A.GetTranslation("L35")))
                            {
                                bool blnBreak = false;
                                try
                                {
                                    blnBreak = IsValidFolder(strSourceM);
                                }
                                catch
                                {
                                }
                                if (blnBreak) CheckedList.Add(strSourceM);
                            }
                            else
                            {
                                CheckedList.Add(strSourceM);
                            }
                        }
                        else
                        {
                            if ((attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                            {
                                CheckedList.Add(strSourceFolder);
                            }
                        }
                    }
                    // Recursion runs for every node's children whether or not the node itself is
                    // checked, so checked descendants of unchecked parents are still collected.
                    CheckedList.AddRange(GetCheckedFoldersList(cNode.Nodes));
                }
            }
            return CheckedList;
        }
        #endregion

        /// <summary>
        /// Releases the designer components container before the base Form disposes the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void TxtDestinationAccount_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// this method adds the application's server certificate validation handler
        /// to the existing validation callback
        /// </summary>
        public static void BypassCertificateError()
        {
            // The handler is created once and kept in the static field, so later calls reuse the
            // same delegate.
            if (certHandler == null)
            {
                certHandler = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            }
            // The += combines this handler with any handlers already attached, so they stay in the
            // invocation chain.
            ServicePointManager.ServerCertificateValidationCallback += certHandler;
        }

        /// <summary>
        /// this method prepares a fresh, dated temporary working folder, runs the startup
        /// initialization and installs the certificate validation handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Load(object sender, EventArgs e)
        {
            // If a translation lookup or date formatting throws, the outer catch keeps whatever
            // path has been built so far, and initialization still runs.
            strTempPath = Path.GetTempPath();
            try
            {
                string strDateStamp;
                DateTime dtNow = DateTime.Now;
                // The folder name depends on the current local time formatted with the translated
                // format string.
                strDateStamp = dtNow.ToString(A.GetTranslation("TempDateFormat"));
                strTempPath = strTempPath + A.GetTranslation("TempFolderPrefix") + A.GetTranslation("TempFolderName") + strDateStamp;
                try
                {
                    if (!Directory.Exists(strTempPath))
                    {
                        Directory.CreateDirectory(strTempPath);
                    }
                    else
                    {
                        // A folder with the same name is deleted recursively and recreated so it
                        // starts empty. Failures are swallowed, so the folder may not exist
                        // afterwards.
                        Directory.Delete(strTempPath, true);
                        Directory.CreateDirectory(strTempPath);
                    }
                }
                catch
                {
                }
                // The L11 text is appended even when creating the folder failed, because the inner
                // catch lets execution continue.
                strTempPath += A.GetTranslation("L11");
            }
            catch
            {
            }
            // Settings and controls are initialized and the certificate handler is installed in
            // this order, and all three run even if the temp folder setup failed.
            InitializeSettings();
            InitializeControls();
            BypassCertificateError();
        }
    }
}
