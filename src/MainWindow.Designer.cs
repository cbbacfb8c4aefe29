namespace PSTConverterWizard
{
    partial class MainWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public MainWindow()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblStep1 = new System.Windows.Forms.Label();
            this.lblStep2 = new System.Windows.Forms.Label();
            this.lblStep3 = new System.Windows.Forms.Label();
            this.pnlSource = new System.Windows.Forms.Panel();
            this.lblSource = new System.Windows.Forms.Label();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.btnLoadSource = new System.Windows.Forms.Button();
            this.tvSource = new System.Windows.Forms.TreeView();
            this.pnlTarget = new System.Windows.Forms.Panel();
            this.lblTarget = new System.Windows.Forms.Label();
            this.lstTarget = new System.Windows.Forms.ListBox();
            this.lblDestination = new System.Windows.Forms.Label();
            this.txtDestination = new System.Windows.Forms.TextBox();
            this.lblDestinationAccount = new System.Windows.Forms.Label();
            this.txtDestinationAccount = new System.Windows.Forms.TextBox();
            this.chk_DeleteTargetFolder = new System.Windows.Forms.CheckBox();
            this.chk_Office365 = new System.Windows.Forms.CheckBox();
            this.chk_SchemaValidate = new System.Windows.Forms.CheckBox();
            this.chk_FolderNameFix = new System.Windows.Forms.CheckBox();
            this.chk_DuplicateFilter = new System.Windows.Forms.CheckBox();
            this.chk_ConvertASDraft = new System.Windows.Forms.CheckBox();
            this.chk_SplitPST = new System.Windows.Forms.CheckBox();
            this.pnlConvert = new System.Windows.Forms.Panel();
            this.tvDestination = new System.Windows.Forms.TreeView();
            this.imgDestination = new System.Windows.Forms.ImageList(this.components);
            this.lblProgress = new System.Windows.Forms.Label();
            this.prgBusy = new System.Windows.Forms.ProgressBar();
            this.btnConvert = new System.Windows.Forms.Button();
            this.lblBuyNow = new System.Windows.Forms.LinkLabel();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlSource.SuspendLayout();
            this.pnlTarget.SuspendLayout();
            this.pnlConvert.SuspendLayout();
            this.SuspendLayout();
            //
            // lblStep1
            //
            this.lblStep1.AutoSize = true;
            this.lblStep1.Location = new System.Drawing.Point(12, 12);
            this.lblStep1.Name = "lblStep1";
            this.lblStep1.Text = "1. Source";
            //
            // lblStep2
            //
            this.lblStep2.AutoSize = true;
            this.lblStep2.Location = new System.Drawing.Point(160, 12);
            this.lblStep2.Name = "lblStep2";
            this.lblStep2.Text = "2. Target";
            //
            // lblStep3
            //
            this.lblStep3.AutoSize = true;
            this.lblStep3.Location = new System.Drawing.Point(308, 12);
            this.lblStep3.Name = "lblStep3";
            this.lblStep3.Text = "3. Convert";
            //
            // pnlSource
            //
            this.pnlSource.Controls.Add(this.lblSource);
            this.pnlSource.Controls.Add(this.txtSource);
            this.pnlSource.Controls.Add(this.btnLoadSource);
            this.pnlSource.Controls.Add(this.tvSource);
            this.pnlSource.Location = new System.Drawing.Point(12, 40);
            this.pnlSource.Name = "pnlSource";
            this.pnlSource.Size = new System.Drawing.Size(600, 360);
            //
            // lblSource
            //
            this.lblSource.AutoSize = true;
            this.lblSource.Location = new System.Drawing.Point(0, 6);
            this.lblSource.Name = "lblSource";
            this.lblSource.Text = "Source folder:";
            //
            // txtSource
            //
            this.txtSource.Location = new System.Drawing.Point(100, 3);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(400, 20);
            //
            // btnLoadSource
            //
            this.btnLoadSource.Location = new System.Drawing.Point(510, 2);
            this.btnLoadSource.Name = "btnLoadSource";
            this.btnLoadSource.Size = new System.Drawing.Size(90, 23);
            this.btnLoadSource.Text = "Load";
            this.btnLoadSource.Click += new System.EventHandler(this.BtnLoadSource_Click);
            //
            // tvSource
            //
            this.tvSource.CheckBoxes = true;
            this.tvSource.Location = new System.Drawing.Point(0, 32);
            this.tvSource.Name = "tvSource";
            this.tvSource.Size = new System.Drawing.Size(600, 328);
            //
            // pnlTarget
            //
            this.pnlTarget.Controls.Add(this.lblTarget);
            this.pnlTarget.Controls.Add(this.lstTarget);
            this.pnlTarget.Controls.Add(this.lblDestination);
            this.pnlTarget.Controls.Add(this.txtDestination);
            this.pnlTarget.Controls.Add(this.lblDestinationAccount);
            this.pnlTarget.Controls.Add(this.txtDestinationAccount);
            this.pnlTarget.Controls.Add(this.chk_DeleteTargetFolder);
            this.pnlTarget.Controls.Add(this.chk_Office365);
            this.pnlTarget.Controls.Add(this.chk_SchemaValidate);
            this.pnlTarget.Controls.Add(this.chk_FolderNameFix);
            this.pnlTarget.Controls.Add(this.chk_DuplicateFilter);
            this.pnlTarget.Controls.Add(this.chk_ConvertASDraft);
            this.pnlTarget.Controls.Add(this.chk_SplitPST);
            this.pnlTarget.Location = new System.Drawing.Point(12, 40);
            this.pnlTarget.Name = "pnlTarget";
            this.pnlTarget.Size = new System.Drawing.Size(600, 360);
            //
            // lblTarget
            //
            this.lblTarget.AutoSize = true;
            this.lblTarget.Location = new System.Drawing.Point(0, 6);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Text = "Convert to:";
            //
            // lstTarget
            //
            this.lstTarget.Location = new System.Drawing.Point(0, 24);
            this.lstTarget.Name = "lstTarget";
            this.lstTarget.Size = new System.Drawing.Size(250, 330);
            //
            // lblDestination
            //
            this.lblDestination.AutoSize = true;
            this.lblDestination.Location = new System.Drawing.Point(270, 6);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Text = "Destination folder:";
            //
            // txtDestination
            //
            this.txtDestination.Location = new System.Drawing.Point(270, 24);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new System.Drawing.Size(330, 20);
            //
            // lblDestinationAccount
            //
            this.lblDestinationAccount.AutoSize = true;
            this.lblDestinationAccount.Location = new System.Drawing.Point(270, 54);
            this.lblDestinationAccount.Name = "lblDestinationAccount";
            this.lblDestinationAccount.Text = "Destination account / top folder:";
            //
            // txtDestinationAccount
            //
            this.txtDestinationAccount.Location = new System.Drawing.Point(270, 72);
            this.txtDestinationAccount.Name = "txtDestinationAccount";
            this.txtDestinationAccount.Size = new System.Drawing.Size(330, 20);
            this.txtDestinationAccount.TextChanged += new System.EventHandler(this.TxtDestinationAccount_TextChanged);
            //
            // chk_DeleteTargetFolder
            //
            this.chk_DeleteTargetFolder.AutoSize = true;
            this.chk_DeleteTargetFolder.Location = new System.Drawing.Point(270, 104);
            this.chk_DeleteTargetFolder.Name = "chk_DeleteTargetFolder";
            this.chk_DeleteTargetFolder.Text = "Delete the target folder first";
            //
            // chk_Office365
            //
            this.chk_Office365.AutoSize = true;
            this.chk_Office365.Location = new System.Drawing.Point(270, 130);
            this.chk_Office365.Name = "chk_Office365";
            this.chk_Office365.Text = "Office 365 IMAP client";
            //
            // chk_SchemaValidate
            //
            this.chk_SchemaValidate.AutoSize = true;
            this.chk_SchemaValidate.Location = new System.Drawing.Point(270, 156);
            this.chk_SchemaValidate.Name = "chk_SchemaValidate";
            this.chk_SchemaValidate.Text = "Validate IMAP folder names";
            //
            // chk_FolderNameFix
            //
            this.chk_FolderNameFix.AutoSize = true;
            this.chk_FolderNameFix.Location = new System.Drawing.Point(270, 182);
            this.chk_FolderNameFix.Name = "chk_FolderNameFix";
            this.chk_FolderNameFix.Text = "Fix '/' in IMAP folder names";
            //
            // chk_DuplicateFilter
            //
            this.chk_DuplicateFilter.AutoSize = true;
            this.chk_DuplicateFilter.Location = new System.Drawing.Point(270, 208);
            this.chk_DuplicateFilter.Name = "chk_DuplicateFilter";
            this.chk_DuplicateFilter.Text = "Skip duplicate messages";
            //
            // chk_ConvertASDraft
            //
            this.chk_ConvertASDraft.AutoSize = true;
            this.chk_ConvertASDraft.Location = new System.Drawing.Point(270, 234);
            this.chk_ConvertASDraft.Name = "chk_ConvertASDraft";
            this.chk_ConvertASDraft.Text = "Convert as draft";
            //
            // chk_SplitPST
            //
            this.chk_SplitPST.AutoSize = true;
            this.chk_SplitPST.Location = new System.Drawing.Point(270, 260);
            this.chk_SplitPST.Name = "chk_SplitPST";
            this.chk_SplitPST.Text = "Split PST by size";
            //
            // pnlConvert
            //
            this.pnlConvert.Controls.Add(this.tvDestination);
            this.pnlConvert.Controls.Add(this.lblProgress);
            this.pnlConvert.Controls.Add(this.prgBusy);
            this.pnlConvert.Controls.Add(this.btnConvert);
            this.pnlConvert.Location = new System.Drawing.Point(12, 40);
            this.pnlConvert.Name = "pnlConvert";
            this.pnlConvert.Size = new System.Drawing.Size(600, 360);
            //
            // tvDestination
            //
            this.tvDestination.ImageList = this.imgDestination;
            this.tvDestination.Location = new System.Drawing.Point(0, 0);
            this.tvDestination.Name = "tvDestination";
            this.tvDestination.Size = new System.Drawing.Size(600, 260);
            //
            // imgDestination
            //
            this.imgDestination.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imgDestination.ImageSize = new System.Drawing.Size(16, 16);
            //
            // lblProgress
            //
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new System.Drawing.Point(0, 270);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Text = "";
            //
            // prgBusy
            //
            this.prgBusy.Location = new System.Drawing.Point(0, 292);
            this.prgBusy.Name = "prgBusy";
            this.prgBusy.Size = new System.Drawing.Size(600, 20);
            //
            // btnConvert
            //
            this.btnConvert.Location = new System.Drawing.Point(510, 326);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(90, 28);
            this.btnConvert.Text = "Convert";
            this.btnConvert.Click += new System.EventHandler(this.BtnConvert_Click);
            //
            // lblBuyNow
            //
            this.lblBuyNow.AutoSize = true;
            this.lblBuyNow.Location = new System.Drawing.Point(12, 420);
            this.lblBuyNow.Name = "lblBuyNow";
            this.lblBuyNow.Text = "Buy Now";
            this.lblBuyNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LblBuyNow_LinkClicked);
            //
            // btnNext
            //
            this.btnNext.Location = new System.Drawing.Point(426, 412);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(90, 28);
            this.btnNext.Text = "Next";
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(522, 412);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 28);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            //
            // MainWindow
            //
            this.ClientSize = new System.Drawing.Size(624, 452);
            this.Controls.Add(this.lblStep1);
            this.Controls.Add(this.lblStep2);
            this.Controls.Add(this.lblStep3);
            this.Controls.Add(this.pnlSource);
            this.Controls.Add(this.pnlTarget);
            this.Controls.Add(this.pnlConvert);
            this.Controls.Add(this.lblBuyNow);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PST Converter Wizard";
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.pnlSource.ResumeLayout(false);
            this.pnlSource.PerformLayout();
            this.pnlTarget.ResumeLayout(false);
            this.pnlTarget.PerformLayout();
            this.pnlConvert.ResumeLayout(false);
            this.pnlConvert.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblStep1;
        private System.Windows.Forms.Label lblStep2;
        private System.Windows.Forms.Label lblStep3;
        private System.Windows.Forms.Panel pnlSource;
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.TextBox txtSource;
        private System.Windows.Forms.Button btnLoadSource;
        private System.Windows.Forms.TreeView tvSource;
        private System.Windows.Forms.Panel pnlTarget;
        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.ListBox lstTarget;
        private System.Windows.Forms.Label lblDestination;
        private System.Windows.Forms.TextBox txtDestination;
        private System.Windows.Forms.Label lblDestinationAccount;
        private System.Windows.Forms.TextBox txtDestinationAccount;
        private System.Windows.Forms.CheckBox chk_DeleteTargetFolder;
        private System.Windows.Forms.CheckBox chk_Office365;
        private System.Windows.Forms.CheckBox chk_SchemaValidate;
        private System.Windows.Forms.CheckBox chk_FolderNameFix;
        private System.Windows.Forms.CheckBox chk_DuplicateFilter;
        private System.Windows.Forms.CheckBox chk_ConvertASDraft;
        private System.Windows.Forms.CheckBox chk_SplitPST;
        private System.Windows.Forms.Panel pnlConvert;
        private System.Windows.Forms.TreeView tvDestination;
        private System.Windows.Forms.ImageList imgDestination;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.ProgressBar prgBusy;
        private System.Windows.Forms.Button btnConvert;
        private System.Windows.Forms.LinkLabel lblBuyNow;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
    }
}
