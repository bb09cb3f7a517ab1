namespace ConfigComparison
{
    partial class ConfigComparisonFileSelection
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigComparisonFileSelection));
            this.panelFileSelection = new System.Windows.Forms.Panel();
            this.panelInferior = new System.Windows.Forms.Panel();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.grpbOptions = new System.Windows.Forms.GroupBox();
            this.picBoxCheckmark = new System.Windows.Forms.PictureBox();
            this.chkbxCYMEMEXIdentifiers = new System.Windows.Forms.CheckBox();
            this.BtnAccept = new System.Windows.Forms.Button();
            this.splitContainerConfigurations = new System.Windows.Forms.SplitContainer();
            this.panelRemoteConfiguration1 = new System.Windows.Forms.Panel();
            this.rtbInformationRemote1 = new System.Windows.Forms.RichTextBox();
            this.portUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.lblFileTypeRemote1 = new System.Windows.Forms.Label();
            this.btnRemoteDownload1 = new System.Windows.Forms.Button();
            this.txtRemotePath1 = new System.Windows.Forms.TextBox();
            this.txtUserRemote1 = new System.Windows.Forms.TextBox();
            this.txtPasswordRemote1 = new System.Windows.Forms.TextBox();
            this.btnRemotePath1 = new System.Windows.Forms.Button();
            this.lblServerIPRemote1 = new System.Windows.Forms.Label();
            this.lblPathRemote1 = new System.Windows.Forms.Label();
            this.lblPortRemote1 = new System.Windows.Forms.Label();
            this.lblPasswordRemote1 = new System.Windows.Forms.Label();
            this.ipacRemote1 = new IPAddressControlLib.IPAddressControl();
            this.lblUserRemote1 = new System.Windows.Forms.Label();
            this.cmbRemote1 = new System.Windows.Forms.ComboBox();
            this.panelLocalConfiguration1 = new System.Windows.Forms.Panel();
            this.btnLocalPath1 = new System.Windows.Forms.Button();
            this.txtLocalPath1 = new System.Windows.Forms.TextBox();
            this.lblLocalPath1 = new System.Windows.Forms.Label();
            this.RdbRemoteConfiguration1 = new System.Windows.Forms.RadioButton();
            this.RdbLocalConfiguration1 = new System.Windows.Forms.RadioButton();
            this.lblChooseOption1 = new System.Windows.Forms.Label();
            this.panelTitleConfiguration1 = new System.Windows.Forms.Panel();
            this.lblConfiguration1 = new System.Windows.Forms.Label();
            this.panelRemoteConfiguration2 = new System.Windows.Forms.Panel();
            this.portUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.rtbInformationRemote2 = new System.Windows.Forms.RichTextBox();
            this.btnRemoteDownload2 = new System.Windows.Forms.Button();
            this.cmbRemote2 = new System.Windows.Forms.ComboBox();
            this.ipacRemote2 = new IPAddressControlLib.IPAddressControl();
            this.txtUserRemote2 = new System.Windows.Forms.TextBox();
            this.txtPasswordRemote2 = new System.Windows.Forms.TextBox();
            this.btnRemotePath2 = new System.Windows.Forms.Button();
            this.txtRemotePath2 = new System.Windows.Forms.TextBox();
            this.lblPathRemote2 = new System.Windows.Forms.Label();
            this.lblPasswordRemote2 = new System.Windows.Forms.Label();
            this.lblUserRemote2 = new System.Windows.Forms.Label();
            this.lblPortRemote2 = new System.Windows.Forms.Label();
            this.lblFileTypeRemote2 = new System.Windows.Forms.Label();
            this.lblServerIPRemote2 = new System.Windows.Forms.Label();
            this.panelLocalConfiguration2 = new System.Windows.Forms.Panel();
            this.btnLocalPath2 = new System.Windows.Forms.Button();
            this.txtLocalPath2 = new System.Windows.Forms.TextBox();
            this.lblLocalPath2 = new System.Windows.Forms.Label();
            this.RdbRemoteConfiguration2 = new System.Windows.Forms.RadioButton();
            this.RdbLocalConfiguration2 = new System.Windows.Forms.RadioButton();
            this.lblChooseOption2 = new System.Windows.Forms.Label();
            this.panelTitleConfiguration2 = new System.Windows.Forms.Panel();
            this.lblConfiguration2 = new System.Windows.Forms.Label();
            this.splitterConfigurations = new System.Windows.Forms.Splitter();
            this.lblFileSelectionWindowTitle = new System.Windows.Forms.Label();
            this.errorProviderDownload1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderDownload2 = new System.Windows.Forms.ErrorProvider(this.components);
            this.panelFileSelection.SuspendLayout();
            this.panelInferior.SuspendLayout();
            this.grpbOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxCheckmark)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerConfigurations)).BeginInit();
            this.splitContainerConfigurations.Panel1.SuspendLayout();
            this.splitContainerConfigurations.Panel2.SuspendLayout();
            this.splitContainerConfigurations.SuspendLayout();
            this.panelRemoteConfiguration1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portUpDown1)).BeginInit();
            this.panelLocalConfiguration1.SuspendLayout();
            this.panelTitleConfiguration1.SuspendLayout();
            this.panelRemoteConfiguration2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portUpDown2)).BeginInit();
            this.panelLocalConfiguration2.SuspendLayout();
            this.panelTitleConfiguration2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderDownload1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderDownload2)).BeginInit();
            this.SuspendLayout();
            // 
            // panelFileSelection
            // 
            this.panelFileSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelFileSelection.BackColor = System.Drawing.Color.White;
            this.panelFileSelection.Controls.Add(this.panelInferior);
            this.panelFileSelection.Controls.Add(this.splitContainerConfigurations);
            this.panelFileSelection.Controls.Add(this.splitterConfigurations);
            this.panelFileSelection.Location = new System.Drawing.Point(3, 25);
            this.panelFileSelection.Name = "panelFileSelection";
            this.panelFileSelection.Size = new System.Drawing.Size(815, 157);
            this.panelFileSelection.TabIndex = 3;
            // 
            // panelInferior
            // 
            this.panelInferior.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelInferior.Controls.Add(this.BtnCancel);
            this.panelInferior.Controls.Add(this.grpbOptions);
            this.panelInferior.Controls.Add(this.BtnAccept);
            this.panelInferior.Location = new System.Drawing.Point(3, 117);
            this.panelInferior.Name = "panelInferior";
            this.panelInferior.Size = new System.Drawing.Size(806, 36);
            this.panelInferior.TabIndex = 5;
            // 
            // BtnCancel
            // 
            this.BtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Location = new System.Drawing.Point(692, 6);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(104, 25);
            this.BtnCancel.TabIndex = 3;
            this.BtnCancel.Text = "btnCancel";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // grpbOptions
            // 
            this.grpbOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.grpbOptions.Controls.Add(this.picBoxCheckmark);
            this.grpbOptions.Controls.Add(this.chkbxCYMEMEXIdentifiers);
            this.grpbOptions.Enabled = false;
            this.grpbOptions.Location = new System.Drawing.Point(4, 6);
            this.grpbOptions.Name = "grpbOptions";
            this.grpbOptions.Size = new System.Drawing.Size(577, 24);
            this.grpbOptions.TabIndex = 5;
            this.grpbOptions.TabStop = false;
            this.grpbOptions.Text = "grpbOptions";
            this.grpbOptions.Visible = false;
            // 
            // picBoxCheckmark
            // 
            this.picBoxCheckmark.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.picBoxCheckmark.BackColor = System.Drawing.Color.Transparent;
            this.picBoxCheckmark.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.picBoxCheckmark.Image = global::ConfigComparison.Properties.Resources._unchecked;
            this.picBoxCheckmark.ImageLocation = "";
            this.picBoxCheckmark.Location = new System.Drawing.Point(13, 11);
            this.picBoxCheckmark.Margin = new System.Windows.Forms.Padding(0);
            this.picBoxCheckmark.Name = "picBoxCheckmark";
            this.picBoxCheckmark.Size = new System.Drawing.Size(18, 17);
            this.picBoxCheckmark.TabIndex = 2;
            this.picBoxCheckmark.TabStop = false;
            this.picBoxCheckmark.Click += new System.EventHandler(this.picBoxCheckmark_Click);
            // 
            // chkbxCYMEMEXIdentifiers
            // 
            this.chkbxCYMEMEXIdentifiers.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkbxCYMEMEXIdentifiers.AutoSize = true;
            this.chkbxCYMEMEXIdentifiers.FlatAppearance.CheckedBackColor = System.Drawing.Color.DarkGray;
            this.chkbxCYMEMEXIdentifiers.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkbxCYMEMEXIdentifiers.Location = new System.Drawing.Point(16, 9);
            this.chkbxCYMEMEXIdentifiers.Name = "chkbxCYMEMEXIdentifiers";
            this.chkbxCYMEMEXIdentifiers.Size = new System.Drawing.Size(114, 17);
            this.chkbxCYMEMEXIdentifiers.TabIndex = 1;
            this.chkbxCYMEMEXIdentifiers.Text = "chkbxCYMEMEXIdentifiers";
            this.chkbxCYMEMEXIdentifiers.UseVisualStyleBackColor = true;
            this.chkbxCYMEMEXIdentifiers.CheckedChanged += new System.EventHandler(this.chkbxCYMEMEXIdentifiers_CheckedChanged);
            // 
            // BtnAccept
            // 
            this.BtnAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnAccept.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BtnAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnAccept.Location = new System.Drawing.Point(593, 6);
            this.BtnAccept.Name = "BtnAccept";
            this.BtnAccept.Size = new System.Drawing.Size(93, 25);
            this.BtnAccept.TabIndex = 2;
            this.BtnAccept.Text = "btnAccept";
            this.BtnAccept.UseVisualStyleBackColor = true;
            this.BtnAccept.Click += new System.EventHandler(this.BtnAccept_Click);
            // 
            // splitContainerConfigurations
            // 
            this.splitContainerConfigurations.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainerConfigurations.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainerConfigurations.Location = new System.Drawing.Point(3, 3);
            this.splitContainerConfigurations.Name = "splitContainerConfigurations";
            // 
            // splitContainerConfigurations.Panel1
            // 
            this.splitContainerConfigurations.Panel1.Controls.Add(this.panelRemoteConfiguration1);
            this.splitContainerConfigurations.Panel1.Controls.Add(this.panelLocalConfiguration1);
            this.splitContainerConfigurations.Panel1.Controls.Add(this.RdbRemoteConfiguration1);
            this.splitContainerConfigurations.Panel1.Controls.Add(this.RdbLocalConfiguration1);
            this.splitContainerConfigurations.Panel1.Controls.Add(this.lblChooseOption1);
            this.splitContainerConfigurations.Panel1.Controls.Add(this.panelTitleConfiguration1);
            // 
            // splitContainerConfigurations.Panel2
            // 
            this.splitContainerConfigurations.Panel2.Controls.Add(this.panelRemoteConfiguration2);
            this.splitContainerConfigurations.Panel2.Controls.Add(this.panelLocalConfiguration2);
            this.splitContainerConfigurations.Panel2.Controls.Add(this.RdbRemoteConfiguration2);
            this.splitContainerConfigurations.Panel2.Controls.Add(this.RdbLocalConfiguration2);
            this.splitContainerConfigurations.Panel2.Controls.Add(this.lblChooseOption2);
            this.splitContainerConfigurations.Panel2.Controls.Add(this.panelTitleConfiguration2);
            this.splitContainerConfigurations.Size = new System.Drawing.Size(807, 108);
            this.splitContainerConfigurations.SplitterDistance = 406;
            this.splitContainerConfigurations.TabIndex = 4;
            // 
            // panelRemoteConfiguration1
            // 
            this.panelRemoteConfiguration1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRemoteConfiguration1.AutoSize = true;
            this.panelRemoteConfiguration1.Controls.Add(this.rtbInformationRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.portUpDown1);
            this.panelRemoteConfiguration1.Controls.Add(this.lblFileTypeRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.btnRemoteDownload1);
            this.panelRemoteConfiguration1.Controls.Add(this.txtRemotePath1);
            this.panelRemoteConfiguration1.Controls.Add(this.txtUserRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.txtPasswordRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.btnRemotePath1);
            this.panelRemoteConfiguration1.Controls.Add(this.lblServerIPRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.lblPathRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.lblPortRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.lblPasswordRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.ipacRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.lblUserRemote1);
            this.panelRemoteConfiguration1.Controls.Add(this.cmbRemote1);
            this.panelRemoteConfiguration1.Enabled = false;
            this.panelRemoteConfiguration1.Location = new System.Drawing.Point(8, 143);
            this.panelRemoteConfiguration1.Name = "panelRemoteConfiguration1";
            this.panelRemoteConfiguration1.Size = new System.Drawing.Size(384, 320);
            this.panelRemoteConfiguration1.TabIndex = 6;
            this.panelRemoteConfiguration1.Visible = false;
            // 
            // rtbInformationRemote1
            // 
            this.rtbInformationRemote1.Location = new System.Drawing.Point(10, 200);
            this.rtbInformationRemote1.Name = "rtbInformationRemote1";
            this.rtbInformationRemote1.Size = new System.Drawing.Size(368, 111);
            this.rtbInformationRemote1.TabIndex = 9;
            this.rtbInformationRemote1.Text = "";
            // 
            // portUpDown1
            // 
            this.portUpDown1.Location = new System.Drawing.Point(133, 64);
            this.portUpDown1.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.portUpDown1.Name = "portUpDown1";
            this.portUpDown1.Size = new System.Drawing.Size(229, 20);
            this.portUpDown1.TabIndex = 10;
            this.portUpDown1.Value = new decimal(new int[] {
            22,
            0,
            0,
            0});
            // 
            // lblFileTypeRemote1
            // 
            this.lblFileTypeRemote1.AutoSize = true;
            this.lblFileTypeRemote1.Location = new System.Drawing.Point(7, 14);
            this.lblFileTypeRemote1.Name = "lblFileTypeRemote1";
            this.lblFileTypeRemote1.Size = new System.Drawing.Size(100, 13);
            this.lblFileTypeRemote1.TabIndex = 1;
            this.lblFileTypeRemote1.Text = "lblFileTypeRemote1";
            this.lblFileTypeRemote1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRemoteDownload1
            // 
            this.btnRemoteDownload1.Location = new System.Drawing.Point(133, 171);
            this.btnRemoteDownload1.Name = "btnRemoteDownload1";
            this.btnRemoteDownload1.Size = new System.Drawing.Size(125, 23);
            this.btnRemoteDownload1.TabIndex = 8;
            this.btnRemoteDownload1.Text = "btnRemoteDownload1";
            this.btnRemoteDownload1.UseVisualStyleBackColor = true;
            // 
            // txtRemotePath1
            // 
            this.txtRemotePath1.BackColor = System.Drawing.SystemColors.Control;
            this.txtRemotePath1.Location = new System.Drawing.Point(168, 144);
            this.txtRemotePath1.Name = "txtRemotePath1";
            this.txtRemotePath1.ReadOnly = true;
            this.txtRemotePath1.Size = new System.Drawing.Size(194, 20);
            this.txtRemotePath1.TabIndex = 7;
            // 
            // txtUserRemote1
            // 
            this.txtUserRemote1.Location = new System.Drawing.Point(133, 90);
            this.txtUserRemote1.Name = "txtUserRemote1";
            this.txtUserRemote1.Size = new System.Drawing.Size(229, 20);
            this.txtUserRemote1.TabIndex = 4;
            // 
            // txtPasswordRemote1
            // 
            this.txtPasswordRemote1.Location = new System.Drawing.Point(132, 118);
            this.txtPasswordRemote1.Name = "txtPasswordRemote1";
            this.txtPasswordRemote1.PasswordChar = '*';
            this.txtPasswordRemote1.Size = new System.Drawing.Size(230, 20);
            this.txtPasswordRemote1.TabIndex = 5;
            // 
            // btnRemotePath1
            // 
            this.btnRemotePath1.Image = ((System.Drawing.Image)(resources.GetObject("btnRemotePath1.Image")));
            this.btnRemotePath1.Location = new System.Drawing.Point(133, 143);
            this.btnRemotePath1.Name = "btnRemotePath1";
            this.btnRemotePath1.Size = new System.Drawing.Size(29, 20);
            this.btnRemotePath1.TabIndex = 6;
            this.btnRemotePath1.UseVisualStyleBackColor = true;
            // 
            // lblServerIPRemote1
            // 
            this.lblServerIPRemote1.AutoSize = true;
            this.lblServerIPRemote1.Location = new System.Drawing.Point(7, 41);
            this.lblServerIPRemote1.Name = "lblServerIPRemote1";
            this.lblServerIPRemote1.Size = new System.Drawing.Size(101, 13);
            this.lblServerIPRemote1.TabIndex = 0;
            this.lblServerIPRemote1.Text = "lblServerIPRemote1";
            this.lblServerIPRemote1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPathRemote1
            // 
            this.lblPathRemote1.Location = new System.Drawing.Point(7, 147);
            this.lblPathRemote1.Name = "lblPathRemote1";
            this.lblPathRemote1.Size = new System.Drawing.Size(82, 13);
            this.lblPathRemote1.TabIndex = 5;
            this.lblPathRemote1.Text = "lblPathRemote1";
            this.lblPathRemote1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPortRemote1
            // 
            this.lblPortRemote1.AutoSize = true;
            this.lblPortRemote1.Location = new System.Drawing.Point(7, 68);
            this.lblPortRemote1.Name = "lblPortRemote1";
            this.lblPortRemote1.Size = new System.Drawing.Size(79, 13);
            this.lblPortRemote1.TabIndex = 2;
            this.lblPortRemote1.Text = "lblPortRemote1";
            this.lblPortRemote1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPasswordRemote1
            // 
            this.lblPasswordRemote1.AutoSize = true;
            this.lblPasswordRemote1.Location = new System.Drawing.Point(7, 121);
            this.lblPasswordRemote1.Name = "lblPasswordRemote1";
            this.lblPasswordRemote1.Size = new System.Drawing.Size(106, 13);
            this.lblPasswordRemote1.TabIndex = 4;
            this.lblPasswordRemote1.Text = "lblPasswordRemote1";
            this.lblPasswordRemote1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ipacRemote1
            // 
            this.ipacRemote1.AllowInternalTab = false;
            this.ipacRemote1.AutoHeight = true;
            this.ipacRemote1.BackColor = System.Drawing.SystemColors.Window;
            this.ipacRemote1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipacRemote1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipacRemote1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ipacRemote1.Location = new System.Drawing.Point(133, 38);
            this.ipacRemote1.Margin = new System.Windows.Forms.Padding(4);
            this.ipacRemote1.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipacRemote1.Name = "ipacRemote1";
            this.ipacRemote1.ReadOnly = false;
            this.ipacRemote1.Size = new System.Drawing.Size(229, 20);
            this.ipacRemote1.TabIndex = 2;
            this.ipacRemote1.Text = "...";
            // 
            // lblUserRemote1
            // 
            this.lblUserRemote1.AutoSize = true;
            this.lblUserRemote1.Location = new System.Drawing.Point(7, 93);
            this.lblUserRemote1.Name = "lblUserRemote1";
            this.lblUserRemote1.Size = new System.Drawing.Size(82, 13);
            this.lblUserRemote1.TabIndex = 3;
            this.lblUserRemote1.Text = "lblUserRemote1";
            this.lblUserRemote1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbRemote1
            // 
            this.cmbRemote1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRemote1.FormattingEnabled = true;
            this.cmbRemote1.Location = new System.Drawing.Point(133, 11);
            this.cmbRemote1.Name = "cmbRemote1";
            this.cmbRemote1.Size = new System.Drawing.Size(229, 21);
            this.cmbRemote1.TabIndex = 1;
            // 
            // panelLocalConfiguration1
            // 
            this.panelLocalConfiguration1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLocalConfiguration1.AutoSize = true;
            this.panelLocalConfiguration1.Controls.Add(this.btnLocalPath1);
            this.panelLocalConfiguration1.Controls.Add(this.txtLocalPath1);
            this.panelLocalConfiguration1.Controls.Add(this.lblLocalPath1);
            this.panelLocalConfiguration1.Location = new System.Drawing.Point(8, 56);
            this.panelLocalConfiguration1.Name = "panelLocalConfiguration1";
            this.panelLocalConfiguration1.Size = new System.Drawing.Size(384, 59);
            this.panelLocalConfiguration1.TabIndex = 5;
            // 
            // btnLocalPath1
            // 
            this.btnLocalPath1.Image = ((System.Drawing.Image)(resources.GetObject("btnLocalPath1.Image")));
            this.btnLocalPath1.Location = new System.Drawing.Point(10, 22);
            this.btnLocalPath1.Name = "btnLocalPath1";
            this.btnLocalPath1.Size = new System.Drawing.Size(31, 20);
            this.btnLocalPath1.TabIndex = 1;
            this.btnLocalPath1.UseVisualStyleBackColor = true;
            this.btnLocalPath1.Click += new System.EventHandler(this.btnLocalPath1_Click);
            // 
            // txtLocalPath1
            // 
            this.txtLocalPath1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtLocalPath1.BackColor = System.Drawing.SystemColors.Control;
            this.txtLocalPath1.Location = new System.Drawing.Point(47, 22);
            this.txtLocalPath1.Name = "txtLocalPath1";
            this.txtLocalPath1.ReadOnly = true;
            this.txtLocalPath1.Size = new System.Drawing.Size(332, 20);
            this.txtLocalPath1.TabIndex = 2;
            // 
            // lblLocalPath1
            // 
            this.lblLocalPath1.AutoSize = true;
            this.lblLocalPath1.Location = new System.Drawing.Point(7, 6);
            this.lblLocalPath1.Name = "lblLocalPath1";
            this.lblLocalPath1.Size = new System.Drawing.Size(71, 13);
            this.lblLocalPath1.TabIndex = 0;
            this.lblLocalPath1.Text = "lblLocalPath1";
            // 
            // RdbRemoteConfiguration1
            // 
            this.RdbRemoteConfiguration1.AutoSize = true;
            this.RdbRemoteConfiguration1.Enabled = false;
            this.RdbRemoteConfiguration1.Location = new System.Drawing.Point(8, 121);
            this.RdbRemoteConfiguration1.Name = "RdbRemoteConfiguration1";
            this.RdbRemoteConfiguration1.Size = new System.Drawing.Size(145, 17);
            this.RdbRemoteConfiguration1.TabIndex = 4;
            this.RdbRemoteConfiguration1.TabStop = true;
            this.RdbRemoteConfiguration1.Text = "rdbRemoteConfiguration1";
            this.RdbRemoteConfiguration1.UseVisualStyleBackColor = true;
            this.RdbRemoteConfiguration1.Visible = false;
            this.RdbRemoteConfiguration1.CheckedChanged += new System.EventHandler(this.RdbRemoteConfiguration1_CheckedChanged);
            // 
            // RdbLocalConfiguration1
            // 
            this.RdbLocalConfiguration1.AutoSize = true;
            this.RdbLocalConfiguration1.Enabled = false;
            this.RdbLocalConfiguration1.Location = new System.Drawing.Point(256, 33);
            this.RdbLocalConfiguration1.Name = "RdbLocalConfiguration1";
            this.RdbLocalConfiguration1.Size = new System.Drawing.Size(134, 17);
            this.RdbLocalConfiguration1.TabIndex = 3;
            this.RdbLocalConfiguration1.TabStop = true;
            this.RdbLocalConfiguration1.Text = "rdbLocalConfiguration1";
            this.RdbLocalConfiguration1.UseVisualStyleBackColor = true;
            this.RdbLocalConfiguration1.Visible = false;
            this.RdbLocalConfiguration1.CheckedChanged += new System.EventHandler(this.RdbLocalConfiguration1_CheckedChanged);
            // 
            // lblChooseOption1
            // 
            this.lblChooseOption1.AutoSize = true;
            this.lblChooseOption1.Location = new System.Drawing.Point(7, 33);
            this.lblChooseOption1.Name = "lblChooseOption1";
            this.lblChooseOption1.Size = new System.Drawing.Size(93, 13);
            this.lblChooseOption1.TabIndex = 2;
            this.lblChooseOption1.Text = "lblChooseOption1:";
            // 
            // panelTitleConfiguration1
            // 
            this.panelTitleConfiguration1.BackColor = System.Drawing.Color.LightGray;
            this.panelTitleConfiguration1.Controls.Add(this.lblConfiguration1);
            this.panelTitleConfiguration1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitleConfiguration1.Location = new System.Drawing.Point(0, 0);
            this.panelTitleConfiguration1.Name = "panelTitleConfiguration1";
            this.panelTitleConfiguration1.Size = new System.Drawing.Size(404, 24);
            this.panelTitleConfiguration1.TabIndex = 1;
            // 
            // lblConfiguration1
            // 
            this.lblConfiguration1.AutoSize = true;
            this.lblConfiguration1.Location = new System.Drawing.Point(143, 6);
            this.lblConfiguration1.Name = "lblConfiguration1";
            this.lblConfiguration1.Size = new System.Drawing.Size(85, 13);
            this.lblConfiguration1.TabIndex = 0;
            this.lblConfiguration1.Text = "lblConfiguration1";
            // 
            // panelRemoteConfiguration2
            // 
            this.panelRemoteConfiguration2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRemoteConfiguration2.AutoSize = true;
            this.panelRemoteConfiguration2.Controls.Add(this.portUpDown2);
            this.panelRemoteConfiguration2.Controls.Add(this.rtbInformationRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.btnRemoteDownload2);
            this.panelRemoteConfiguration2.Controls.Add(this.cmbRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.ipacRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.txtUserRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.txtPasswordRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.btnRemotePath2);
            this.panelRemoteConfiguration2.Controls.Add(this.txtRemotePath2);
            this.panelRemoteConfiguration2.Controls.Add(this.lblPathRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.lblPasswordRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.lblUserRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.lblPortRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.lblFileTypeRemote2);
            this.panelRemoteConfiguration2.Controls.Add(this.lblServerIPRemote2);
            this.panelRemoteConfiguration2.Enabled = false;
            this.panelRemoteConfiguration2.Location = new System.Drawing.Point(8, 143);
            this.panelRemoteConfiguration2.Name = "panelRemoteConfiguration2";
            this.panelRemoteConfiguration2.Size = new System.Drawing.Size(384, 320);
            this.panelRemoteConfiguration2.TabIndex = 7;
            this.panelRemoteConfiguration2.Visible = false;
            // 
            // portUpDown2
            // 
            this.portUpDown2.Location = new System.Drawing.Point(133, 64);
            this.portUpDown2.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.portUpDown2.Name = "portUpDown2";
            this.portUpDown2.Size = new System.Drawing.Size(229, 20);
            this.portUpDown2.TabIndex = 11;
            this.portUpDown2.Value = new decimal(new int[] {
            22,
            0,
            0,
            0});
            this.portUpDown2.Validating += new System.ComponentModel.CancelEventHandler(this.portUpDown2_Validating);
            // 
            // rtbInformationRemote2
            // 
            this.rtbInformationRemote2.Location = new System.Drawing.Point(10, 200);
            this.rtbInformationRemote2.Name = "rtbInformationRemote2";
            this.rtbInformationRemote2.Size = new System.Drawing.Size(368, 111);
            this.rtbInformationRemote2.TabIndex = 9;
            this.rtbInformationRemote2.Text = "";
            // 
            // btnRemoteDownload2
            // 
            this.btnRemoteDownload2.Location = new System.Drawing.Point(133, 171);
            this.btnRemoteDownload2.Name = "btnRemoteDownload2";
            this.btnRemoteDownload2.Size = new System.Drawing.Size(125, 23);
            this.btnRemoteDownload2.TabIndex = 8;
            this.btnRemoteDownload2.Text = "btnRemoteDownload2";
            this.btnRemoteDownload2.UseVisualStyleBackColor = true;
            this.btnRemoteDownload2.Click += new System.EventHandler(this.btnRemoteDownload2_Click);
            // 
            // cmbRemote2
            // 
            this.cmbRemote2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRemote2.FormattingEnabled = true;
            this.cmbRemote2.Location = new System.Drawing.Point(133, 11);
            this.cmbRemote2.Name = "cmbRemote2";
            this.cmbRemote2.Size = new System.Drawing.Size(229, 21);
            this.cmbRemote2.TabIndex = 1;
            this.cmbRemote2.Validating += new System.ComponentModel.CancelEventHandler(this.cmbRemote2_Validating);
            // 
            // ipacRemote2
            // 
            this.ipacRemote2.AllowInternalTab = false;
            this.ipacRemote2.AutoHeight = true;
            this.ipacRemote2.BackColor = System.Drawing.SystemColors.Window;
            this.ipacRemote2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipacRemote2.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipacRemote2.Location = new System.Drawing.Point(133, 38);
            this.ipacRemote2.Margin = new System.Windows.Forms.Padding(4);
            this.ipacRemote2.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipacRemote2.Name = "ipacRemote2";
            this.ipacRemote2.ReadOnly = false;
            this.ipacRemote2.Size = new System.Drawing.Size(229, 20);
            this.ipacRemote2.TabIndex = 2;
            this.ipacRemote2.Text = "...";
            this.ipacRemote2.Validating += new System.ComponentModel.CancelEventHandler(this.ipacRemote2_Validating);
            // 
            // txtUserRemote2
            // 
            this.txtUserRemote2.Location = new System.Drawing.Point(133, 90);
            this.txtUserRemote2.Name = "txtUserRemote2";
            this.txtUserRemote2.Size = new System.Drawing.Size(229, 20);
            this.txtUserRemote2.TabIndex = 4;
            this.txtUserRemote2.Validating += new System.ComponentModel.CancelEventHandler(this.txtUserRemote2_Validating);
            // 
            // txtPasswordRemote2
            // 
            this.txtPasswordRemote2.Location = new System.Drawing.Point(132, 118);
            this.txtPasswordRemote2.Name = "txtPasswordRemote2";
            this.txtPasswordRemote2.PasswordChar = '*';
            this.txtPasswordRemote2.Size = new System.Drawing.Size(230, 20);
            this.txtPasswordRemote2.TabIndex = 5;
            this.txtPasswordRemote2.Validating += new System.ComponentModel.CancelEventHandler(this.txtPasswordRemote2_Validating);
            // 
            // btnRemotePath2
            // 
            this.btnRemotePath2.Image = ((System.Drawing.Image)(resources.GetObject("btnRemotePath2.Image")));
            this.btnRemotePath2.Location = new System.Drawing.Point(133, 143);
            this.btnRemotePath2.Name = "btnRemotePath2";
            this.btnRemotePath2.Size = new System.Drawing.Size(29, 20);
            this.btnRemotePath2.TabIndex = 6;
            this.btnRemotePath2.UseVisualStyleBackColor = true;
            this.btnRemotePath2.Click += new System.EventHandler(this.btnRemotePath2_Click);
            // 
            // txtRemotePath2
            // 
            this.txtRemotePath2.BackColor = System.Drawing.SystemColors.Control;
            this.txtRemotePath2.Location = new System.Drawing.Point(168, 144);
            this.txtRemotePath2.Name = "txtRemotePath2";
            this.txtRemotePath2.ReadOnly = true;
            this.txtRemotePath2.Size = new System.Drawing.Size(194, 20);
            this.txtRemotePath2.TabIndex = 7;
            this.txtRemotePath2.Validating += new System.ComponentModel.CancelEventHandler(this.txtRemotePath2_Validating);
            // 
            // lblPathRemote2
            // 
            this.lblPathRemote2.Location = new System.Drawing.Point(7, 147);
            this.lblPathRemote2.Name = "lblPathRemote2";
            this.lblPathRemote2.Size = new System.Drawing.Size(107, 33);
            this.lblPathRemote2.TabIndex = 5;
            this.lblPathRemote2.Text = "lblPathRemote2";
            // 
            // lblPasswordRemote2
            // 
            this.lblPasswordRemote2.AutoSize = true;
            this.lblPasswordRemote2.Location = new System.Drawing.Point(7, 121);
            this.lblPasswordRemote2.Name = "lblPasswordRemote2";
            this.lblPasswordRemote2.Size = new System.Drawing.Size(106, 13);
            this.lblPasswordRemote2.TabIndex = 4;
            this.lblPasswordRemote2.Text = "lblPasswordRemote2";
            // 
            // lblUserRemote2
            // 
            this.lblUserRemote2.AutoSize = true;
            this.lblUserRemote2.Location = new System.Drawing.Point(7, 93);
            this.lblUserRemote2.Name = "lblUserRemote2";
            this.lblUserRemote2.Size = new System.Drawing.Size(82, 13);
            this.lblUserRemote2.TabIndex = 3;
            this.lblUserRemote2.Text = "lblUserRemote2";
            // 
            // lblPortRemote2
            // 
            this.lblPortRemote2.AutoSize = true;
            this.lblPortRemote2.Location = new System.Drawing.Point(7, 68);
            this.lblPortRemote2.Name = "lblPortRemote2";
            this.lblPortRemote2.Size = new System.Drawing.Size(79, 13);
            this.lblPortRemote2.TabIndex = 2;
            this.lblPortRemote2.Text = "lblPortRemote2";
            // 
            // lblFileTypeRemote2
            // 
            this.lblFileTypeRemote2.AutoSize = true;
            this.lblFileTypeRemote2.Location = new System.Drawing.Point(7, 14);
            this.lblFileTypeRemote2.Name = "lblFileTypeRemote2";
            this.lblFileTypeRemote2.Size = new System.Drawing.Size(100, 13);
            this.lblFileTypeRemote2.TabIndex = 1;
            this.lblFileTypeRemote2.Text = "lblFileTypeRemote2";
            // 
            // lblServerIPRemote2
            // 
            this.lblServerIPRemote2.AutoSize = true;
            this.lblServerIPRemote2.Location = new System.Drawing.Point(7, 41);
            this.lblServerIPRemote2.Name = "lblServerIPRemote2";
            this.lblServerIPRemote2.Size = new System.Drawing.Size(101, 13);
            this.lblServerIPRemote2.TabIndex = 0;
            this.lblServerIPRemote2.Text = "lblServerIPRemote2";
            // 
            // panelLocalConfiguration2
            // 
            this.panelLocalConfiguration2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLocalConfiguration2.AutoSize = true;
            this.panelLocalConfiguration2.Controls.Add(this.btnLocalPath2);
            this.panelLocalConfiguration2.Controls.Add(this.txtLocalPath2);
            this.panelLocalConfiguration2.Controls.Add(this.lblLocalPath2);
            this.panelLocalConfiguration2.Location = new System.Drawing.Point(8, 56);
            this.panelLocalConfiguration2.Name = "panelLocalConfiguration2";
            this.panelLocalConfiguration2.Size = new System.Drawing.Size(384, 59);
            this.panelLocalConfiguration2.TabIndex = 6;
            // 
            // btnLocalPath2
            // 
            this.btnLocalPath2.Image = ((System.Drawing.Image)(resources.GetObject("btnLocalPath2.Image")));
            this.btnLocalPath2.Location = new System.Drawing.Point(10, 22);
            this.btnLocalPath2.Name = "btnLocalPath2";
            this.btnLocalPath2.Size = new System.Drawing.Size(31, 20);
            this.btnLocalPath2.TabIndex = 1;
            this.btnLocalPath2.UseVisualStyleBackColor = true;
            this.btnLocalPath2.Click += new System.EventHandler(this.btnLocalPath2_Click);
            // 
            // txtLocalPath2
            // 
            this.txtLocalPath2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.txtLocalPath2.BackColor = System.Drawing.SystemColors.Control;
            this.txtLocalPath2.Location = new System.Drawing.Point(47, 22);
            this.txtLocalPath2.Name = "txtLocalPath2";
            this.txtLocalPath2.ReadOnly = true;
            this.txtLocalPath2.Size = new System.Drawing.Size(332, 20);
            this.txtLocalPath2.TabIndex = 2;
            // 
            // lblLocalPath2
            // 
            this.lblLocalPath2.AutoSize = true;
            this.lblLocalPath2.Location = new System.Drawing.Point(7, 6);
            this.lblLocalPath2.Name = "lblLocalPath2";
            this.lblLocalPath2.Size = new System.Drawing.Size(71, 13);
            this.lblLocalPath2.TabIndex = 0;
            this.lblLocalPath2.Text = "lblLocalPath2";
            // 
            // RdbRemoteConfiguration2
            // 
            this.RdbRemoteConfiguration2.AutoSize = true;
            this.RdbRemoteConfiguration2.Enabled = false;
            this.RdbRemoteConfiguration2.Location = new System.Drawing.Point(8, 121);
            this.RdbRemoteConfiguration2.Name = "RdbRemoteConfiguration2";
            this.RdbRemoteConfiguration2.Size = new System.Drawing.Size(145, 17);
            this.RdbRemoteConfiguration2.TabIndex = 5;
            this.RdbRemoteConfiguration2.TabStop = true;
            this.RdbRemoteConfiguration2.Text = "rdbRemoteConfiguration2";
            this.RdbRemoteConfiguration2.UseVisualStyleBackColor = true;
            this.RdbRemoteConfiguration2.Visible = false;
            this.RdbRemoteConfiguration2.CheckedChanged += new System.EventHandler(this.RdbRemoteConfiguration2_CheckedChanged);
            // 
            // RdbLocalConfiguration2
            // 
            this.RdbLocalConfiguration2.AutoSize = true;
            this.RdbLocalConfiguration2.Enabled = false;
            this.RdbLocalConfiguration2.Location = new System.Drawing.Point(256, 33);
            this.RdbLocalConfiguration2.Name = "RdbLocalConfiguration2";
            this.RdbLocalConfiguration2.Size = new System.Drawing.Size(134, 17);
            this.RdbLocalConfiguration2.TabIndex = 4;
            this.RdbLocalConfiguration2.TabStop = true;
            this.RdbLocalConfiguration2.Text = "rdbLocalConfiguration2";
            this.RdbLocalConfiguration2.UseVisualStyleBackColor = true;
            this.RdbLocalConfiguration2.Visible = false;
            this.RdbLocalConfiguration2.CheckedChanged += new System.EventHandler(this.RdbLocalConfiguration2_CheckedChanged);
            // 
            // lblChooseOption2
            // 
            this.lblChooseOption2.AutoSize = true;
            this.lblChooseOption2.Location = new System.Drawing.Point(7, 33);
            this.lblChooseOption2.Name = "lblChooseOption2";
            this.lblChooseOption2.Size = new System.Drawing.Size(93, 13);
            this.lblChooseOption2.TabIndex = 3;
            this.lblChooseOption2.Text = "lblChooseOption2:";
            // 
            // panelTitleConfiguration2
            // 
            this.panelTitleConfiguration2.BackColor = System.Drawing.Color.LightGray;
            this.panelTitleConfiguration2.Controls.Add(this.lblConfiguration2);
            this.panelTitleConfiguration2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitleConfiguration2.Location = new System.Drawing.Point(0, 0);
            this.panelTitleConfiguration2.Name = "panelTitleConfiguration2";
            this.panelTitleConfiguration2.Size = new System.Drawing.Size(395, 24);
            this.panelTitleConfiguration2.TabIndex = 1;
            // 
            // lblConfiguration2
            // 
            this.lblConfiguration2.AutoSize = true;
            this.lblConfiguration2.Location = new System.Drawing.Point(138, 6);
            this.lblConfiguration2.Name = "lblConfiguration2";
            this.lblConfiguration2.Size = new System.Drawing.Size(85, 13);
            this.lblConfiguration2.TabIndex = 0;
            this.lblConfiguration2.Text = "lblConfiguration2";
            // 
            // splitterConfigurations
            // 
            this.splitterConfigurations.Location = new System.Drawing.Point(0, 0);
            this.splitterConfigurations.Name = "splitterConfigurations";
            this.splitterConfigurations.Size = new System.Drawing.Size(3, 157);
            this.splitterConfigurations.TabIndex = 3;
            this.splitterConfigurations.TabStop = false;
            // 
            // lblFileSelectionWindowTitle
            // 
            this.lblFileSelectionWindowTitle.AutoSize = true;
            this.lblFileSelectionWindowTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblFileSelectionWindowTitle.ForeColor = System.Drawing.Color.Transparent;
            this.lblFileSelectionWindowTitle.Location = new System.Drawing.Point(3, 5);
            this.lblFileSelectionWindowTitle.Name = "lblFileSelectionWindowTitle";
            this.lblFileSelectionWindowTitle.Size = new System.Drawing.Size(136, 13);
            this.lblFileSelectionWindowTitle.TabIndex = 4;
            this.lblFileSelectionWindowTitle.Text = "lblFileSelectionWindowTitle";
            // 
            // errorProviderDownload1
            // 
            this.errorProviderDownload1.BlinkRate = 0;
            this.errorProviderDownload1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderDownload1.ContainerControl = this;
            // 
            // errorProviderDownload2
            // 
            this.errorProviderDownload2.BlinkRate = 0;
            this.errorProviderDownload2.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderDownload2.ContainerControl = this;
            // 
            // ConfigComparisonFileSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = global::ConfigComparison.Properties.Resources.fondo_degradado;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(820, 184);
            this.ControlBox = false;
            this.Controls.Add(this.lblFileSelectionWindowTitle);
            this.Controls.Add(this.panelFileSelection);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(800, 184);
            this.Name = "ConfigComparisonFileSelection";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "File selection";
            this.panelFileSelection.ResumeLayout(false);
            this.panelInferior.ResumeLayout(false);
            this.grpbOptions.ResumeLayout(false);
            this.grpbOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxCheckmark)).EndInit();
            this.splitContainerConfigurations.Panel1.ResumeLayout(false);
            this.splitContainerConfigurations.Panel1.PerformLayout();
            this.splitContainerConfigurations.Panel2.ResumeLayout(false);
            this.splitContainerConfigurations.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerConfigurations)).EndInit();
            this.splitContainerConfigurations.ResumeLayout(false);
            this.panelRemoteConfiguration1.ResumeLayout(false);
            this.panelRemoteConfiguration1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portUpDown1)).EndInit();
            this.panelLocalConfiguration1.ResumeLayout(false);
            this.panelLocalConfiguration1.PerformLayout();
            this.panelTitleConfiguration1.ResumeLayout(false);
            this.panelTitleConfiguration1.PerformLayout();
            this.panelRemoteConfiguration2.ResumeLayout(false);
            this.panelRemoteConfiguration2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portUpDown2)).EndInit();
            this.panelLocalConfiguration2.ResumeLayout(false);
            this.panelLocalConfiguration2.PerformLayout();
            this.panelTitleConfiguration2.ResumeLayout(false);
            this.panelTitleConfiguration2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderDownload1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderDownload2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panelFileSelection;
        private System.Windows.Forms.Label lblFileSelectionWindowTitle;
        private System.Windows.Forms.SplitContainer splitContainerConfigurations;
        private System.Windows.Forms.Label lblConfiguration1;
        private System.Windows.Forms.Label lblConfiguration2;
        private System.Windows.Forms.Splitter splitterConfigurations;
        private System.Windows.Forms.Panel panelTitleConfiguration1;
        private System.Windows.Forms.Panel panelTitleConfiguration2;
        private System.Windows.Forms.RadioButton RdbRemoteConfiguration1;
        private System.Windows.Forms.RadioButton RdbLocalConfiguration1;
        private System.Windows.Forms.Label lblChooseOption1;
        private System.Windows.Forms.RadioButton RdbRemoteConfiguration2;
        private System.Windows.Forms.RadioButton RdbLocalConfiguration2;
        private System.Windows.Forms.Label lblChooseOption2;
        private System.Windows.Forms.Panel panelLocalConfiguration1;
        private System.Windows.Forms.Panel panelInferior;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.GroupBox grpbOptions;
        private System.Windows.Forms.CheckBox chkbxCYMEMEXIdentifiers;
        private System.Windows.Forms.Button BtnAccept;
        private System.Windows.Forms.Panel panelRemoteConfiguration1;
        private System.Windows.Forms.Button btnLocalPath1;
        private System.Windows.Forms.TextBox txtLocalPath1;
        private System.Windows.Forms.Label lblLocalPath1;
        private System.Windows.Forms.Panel panelLocalConfiguration2;
        private System.Windows.Forms.Button btnLocalPath2;
        private System.Windows.Forms.TextBox txtLocalPath2;
        private System.Windows.Forms.Label lblLocalPath2;
        private System.Windows.Forms.Panel panelRemoteConfiguration2;
        private System.Windows.Forms.ComboBox cmbRemote2;
        private IPAddressControlLib.IPAddressControl ipacRemote2;
        private System.Windows.Forms.TextBox txtUserRemote2;
        private System.Windows.Forms.TextBox txtPasswordRemote2;
        private System.Windows.Forms.Button btnRemotePath2;
        private System.Windows.Forms.TextBox txtRemotePath2;
        private System.Windows.Forms.Label lblPathRemote2;
        private System.Windows.Forms.Label lblPasswordRemote2;
        private System.Windows.Forms.Label lblUserRemote2;
        private System.Windows.Forms.Label lblPortRemote2;
        private System.Windows.Forms.Label lblFileTypeRemote2;
        private System.Windows.Forms.Label lblServerIPRemote2;
        private System.Windows.Forms.Button btnRemoteDownload2;
        private System.Windows.Forms.RichTextBox rtbInformationRemote1;
        private System.Windows.Forms.RichTextBox rtbInformationRemote2;
        private System.Windows.Forms.NumericUpDown portUpDown2;
        private System.Windows.Forms.ErrorProvider errorProviderDownload1;
        private System.Windows.Forms.ErrorProvider errorProviderDownload2;
        private System.Windows.Forms.PictureBox picBoxCheckmark;
        private System.Windows.Forms.NumericUpDown portUpDown1;
        private System.Windows.Forms.Label lblFileTypeRemote1;
        private System.Windows.Forms.TextBox txtRemotePath1;
        private System.Windows.Forms.TextBox txtPasswordRemote1;
        private System.Windows.Forms.Label lblServerIPRemote1;
        private System.Windows.Forms.Label lblPortRemote1;
        private IPAddressControlLib.IPAddressControl ipacRemote1;
        private System.Windows.Forms.ComboBox cmbRemote1;
        private System.Windows.Forms.Label lblUserRemote1;
        private System.Windows.Forms.Label lblPasswordRemote1;
        private System.Windows.Forms.Label lblPathRemote1;
        private System.Windows.Forms.Button btnRemotePath1;
        private System.Windows.Forms.TextBox txtUserRemote1;
        private System.Windows.Forms.Button btnRemoteDownload1;
    }
}
