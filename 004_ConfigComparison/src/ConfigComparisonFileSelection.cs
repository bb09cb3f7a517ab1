using IPAddressControlLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;

using WinSCP;

namespace ConfigComparison
{
    public partial class ConfigComparisonFileSelection : Form
    {
        #region GENERAL VARIABLES
        private const Int32 WM_NCHITTEST = 0x0084; //WindowsMessage NC HITTEST
        private const Int32 HT_CLIENT = 0x0001;//HITTEST Client area
        private const Int32 HT_CAPTION = 0x0002;//HITTEST Title
        private const Int32 cGrip = 16;//Resize Grip //Grip size
        private const Int32 cCaption = 32;//Caption bar height; //title bar height
        #endregion GENERAL VARIABLES

        #region FORM VARIABLES
        private const string CmfsDialogsInitialDirectory = "c:\\";//To open the filedialogs
        /// <summary>
        /// Two entries share *.xml, so the extension alone does not tell those formats apart;
        /// CheckValidConfigurationFile compares root elements for that.
        /// </summary>
        private const string CmfsDialogsFileExtensionFilter = "CYMEMEX Files|*.scd;*.cid;*.icd;*.iid;*.tcf;*.xml|SCD Files (*.scd)|*.scd|CID Files (*.cid)|*.cid|ICD Files(.ICD)|*.icd|IID Files (*.iid)|*.iid|TCF Files (*.tcf)|*.tcf|DPF Files (*.xml)|*.xml|Fileset Files (*.xml)|*.xml";//Valid files for the dialog        
        /// <summary>
        /// Combo items separated by "#$#". The first entry becomes the default selection.
        /// </summary>
        private const string CmfsCmbFileTypes = "CID#$#TCF#$#DPF";//For download configuration file
        private const string FileTypeSCD = "SCD";//Variable to set value in one of the remote file type
        private const string FileTypeCID = "CID";//Variable to set value in one of the remote file type, check and compare
        private const string FileTypeTCF = "TCF";//Variable to set value in one of the remote file type                
        private const string FileTypeDPF = "DPF";//Variable to set value in one of the remote file type, check and compare

        /// <summary>
        /// "#$#"-separated, lower case with a leading dot, to match Path.GetExtension after
        /// ToLower.
        /// </summary>
        private const string FileExtensionsCID = ".cid#$#.icd#$#.iid";//Variable to declare the file types that can be check and compared
        private const string FileExtensionsCIDSFTP = "*.cid;*.icd;*.iid";//Variable to declare the file types that can be check and compared
        private const string FileExtensionsXML = ".xml";//Variable to declare the file types that can be check and compared  
        private const string FileExtensionsTCF = ".tcf";
        #endregion FORM VARIABLES

        /// <summary>
        /// Remote CID folders. FileTypeCID_IRLFamily is searched first, and this one only when that
        /// search returns no files.
        /// </summary>
        private const string FileTypeCID_VFamily = "/CID/";
        private const string FileTypeCID_IRLFamily = "/SCL/active/";
        /// <summary>
        /// Static, so the last downloaded path is shared by every instance of this form and
        /// outlives it. Only a non-empty download result writes it.
        /// </summary>
        private static string fileDownloadPath1 = string.Empty;
        private static string fileDownloadPath2 = string.Empty;

        #region PUBLIC FORM VARIABLES
        /// <summary>
        /// Path of the first file of configuration for comparison
        /// </summary>
        public string fileConfigurationPath1 { get; set; }
        /// <summary>
        /// Path of the second file of configuration for comparison
        /// </summary>
        public string fileConfigurationPath2 { get; set; }
        /// <summary>
        /// Boolean variable if the comparison between files is made with CYMEMEX Identifiers or not
        /// </summary>
        public bool cymemexIdentifiers { get; set; }
        #endregion PUBLIC FORM VARIABLES
                        
        #region FORM CONSTRUCTOR
        /// <summary>
        /// Constructor for ConfigComparisonFileSelection
        /// </summary>
        public ConfigComparisonFileSelection()
        {
            InitializeComponent();

            // Checking raises CheckedChanged. That shows the local panel, hides the remote one and
            // copies the still empty local path, so Accept stays disabled.
            RdbLocalConfiguration1.Checked = true;
            RdbLocalConfiguration2.Checked = true;

            // SelectedIndex 0 needs GetFileTypes to return at least one item, and it makes CID,
            // the first entry, the default.
            cmbRemote1.Items.AddRange(GetFileTypes());
            cmbRemote1.SelectedIndex = 0;
            cmbRemote2.Items.AddRange(GetFileTypes());
            cmbRemote2.SelectedIndex = 0;

            // Checked already starts false, so this raises no CheckedChanged, and
            // cymemexIdentifiers keeps its default false.
            chkbxCYMEMEXIdentifiers.Checked = false;

            // The handlers above have already disabled it; this holds the initial state regardless
            // of them.
            BtnAccept.Enabled = false;

            //Translations of the form            
            lblFileSelectionWindowTitle.Text = UITextLookupConverter.Traduccion("LabelFileSelectionWindowName");

            lblConfiguration1.Text = UITextLookupConverter.Traduccion("LabelFirstConfiguration");
            lblConfiguration2.Text = UITextLookupConverter.Traduccion("LabelSecondConfiguration");
            lblChooseOption1.Text = UITextLookupConverter.Traduccion("LabelChooseOption1");
            lblChooseOption2.Text = UITextLookupConverter.Traduccion("LabelChooseOption2");

            RdbLocalConfiguration1.Text = UITextLookupConverter.Traduccion("RaddioLocalConfFile");
            RdbLocalConfiguration2.Text = UITextLookupConverter.Traduccion("RaddioLocalConfFile");
            lblLocalPath1.Text = UITextLookupConverter.Traduccion("LabelLocalPathFile");
            lblLocalPath2.Text = UITextLookupConverter.Traduccion("LabelLocalPathFile");

            RdbRemoteConfiguration1.Text = UITextLookupConverter.Traduccion("RaddioRemoteConfFile");
            RdbRemoteConfiguration2.Text = UITextLookupConverter.Traduccion("RaddioRemoteConfFile");
            lblFileTypeRemote1.Text = UITextLookupConverter.Traduccion("LabelRemoteFileType");
            lblFileTypeRemote2.Text = UITextLookupConverter.Traduccion("LabelRemoteFileType");
            lblServerIPRemote1.Text = UITextLookupConverter.Traduccion("LabelRemoteIPServer");
            lblServerIPRemote2.Text = UITextLookupConverter.Traduccion("LabelRemoteIPServer");
            lblPortRemote1.Text = UITextLookupConverter.Traduccion("LabelRemotePort");
            lblPortRemote2.Text = UITextLookupConverter.Traduccion("LabelRemotePort");
            lblUserRemote1.Text = UITextLookupConverter.Traduccion("LabelRemoteUser");
            lblUserRemote2.Text = UITextLookupConverter.Traduccion("LabelRemoteUser");
            lblPasswordRemote1.Text = UITextLookupConverter.Traduccion("LabelRemotePassword");
            lblPasswordRemote2.Text = UITextLookupConverter.Traduccion("LabelRemotePassword");
            lblPathRemote1.Text = UITextLookupConverter.Traduccion("LabelRemotePahFile");
            lblPathRemote2.Text = UITextLookupConverter.Traduccion("LabelRemotePahFile");
            btnRemoteDownload1.Text = UITextLookupConverter.Traduccion("ButtonRemoteDownload");
            btnRemoteDownload2.Text = UITextLookupConverter.Traduccion("ButtonRemoteDownload");

            grpbOptions.Text = UITextLookupConverter.Traduccion("GroupBoxOptions");
            chkbxCYMEMEXIdentifiers.Text = UITextLookupConverter.Traduccion("CheckCYMEMEXIdent");
            BtnAccept.Text = UITextLookupConverter.Traduccion("Accept");
            BtnCancel.Text = UITextLookupConverter.Traduccion("Cancel");

            //Fonts of the form
            lblFileSelectionWindowTitle.Font = new Font("Segoe UI", 9);

            lblConfiguration1.Font = new Font("Segoe UI", 9);
            lblConfiguration2.Font = new Font("Segoe UI", 9);
            lblChooseOption1.Font = new Font("Segoe UI", 9);
            lblChooseOption2.Font = new Font("Segoe UI", 9);

            RdbLocalConfiguration1.Font = new Font("Segoe UI", 9);
            RdbLocalConfiguration2.Font = new Font("Segoe UI", 9);
            lblLocalPath1.Font = new Font("Segoe UI", 9);
            lblLocalPath2.Font = new Font("Segoe UI", 9);

            RdbRemoteConfiguration1.Font = new Font("Segoe UI", 9);
            RdbRemoteConfiguration2.Font = new Font("Segoe UI", 9);
            lblFileTypeRemote1.Font = new Font("Segoe UI", 9);
            lblFileTypeRemote2.Font = new Font("Segoe UI", 9);
            lblServerIPRemote1.Font = new Font("Segoe UI", 9);
            lblServerIPRemote2.Font = new Font("Segoe UI", 9);
            lblPortRemote1.Font = new Font("Segoe UI", 9);
            lblPortRemote2.Font = new Font("Segoe UI", 9);
            lblUserRemote1.Font = new Font("Segoe UI", 9);
            lblUserRemote2.Font = new Font("Segoe UI", 9);
            lblPasswordRemote1.Font = new Font("Segoe UI", 9);
            lblPasswordRemote2.Font = new Font("Segoe UI", 9);
            lblPathRemote1.Font = new Font("Segoe UI", 9);
            lblPathRemote2.Font = new Font("Segoe UI", 9);
            btnRemoteDownload1.Font = new Font("Segoe UI", 9);
            btnRemoteDownload2.Font = new Font("Segoe UI", 9);

            grpbOptions.Font = new Font("Segoe UI", 9);
            chkbxCYMEMEXIdentifiers.Font = new Font("Segoe UI", 9);
            BtnAccept.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            BtnCancel.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            //Fonts of the form
        }
        #endregion FORM CONSTRUCTOR

        #region FORM EVENTS
        /// <summary>
        /// Event to resize the form
        /// </summary>
        /// <param name="m">Message</param>
        protected override void WndProc(ref Message m)
        {
            // Only WM_NCHITTEST is changed. The form has FormBorderStyle.None, so without this it
            // could not be moved or resized with the mouse.
            if (m.Msg == WM_NCHITTEST)
            {
                // Base runs first, so only points Windows already classified as HT_CLIENT are
                // remapped; any other result is returned unchanged. The form gets this message
                // only for points not covered by a child control.
                base.WndProc(ref m);
                if ((int)m.Result == HT_CLIENT)
                {
                    // LParam packs screen x in the low 16 bits and y in the high 16 bits, and
                    // Point(int) unpacks them; for example, 0x00C80064 gives (100, 200). These are
                    // screen coordinates, hence PointToClient.
                    Point screenPoint = new Point(m.LParam.ToInt32());
                    Point clientPoint = this.PointToClient(screenPoint);
                    // A 10-pixel band along each edge selects a code per region: three columns
                    // each for the top band, the middle rows and the bottom band. Size is used for
                    // the right and bottom limits; with no border, form size and client size
                    // match.
                    if (clientPoint.Y <= 10)
                    {
                        if (clientPoint.X <= 10)
                        {
                            m.Result = (IntPtr)(13);
                        }
                        else
                        {
                            if (clientPoint.X < (Size.Width - 10))
                            {
                                m.Result = (IntPtr)(12);
                            }
                            else
                            {
                                m.Result = (IntPtr)(14);
                            }
                        }
                    }
                    else
                    {
                        if (clientPoint.Y <= (Size.Height - 10))
                        {
                            if (clientPoint.X <= 10)
                            {
                                m.Result = (IntPtr)(10);
                            }
                            else
                            {
                                if (clientPoint.X < (Size.Width - 10))
                                {
                                    // Interior points return 2, the value of HT_CAPTION, so
                                    // dragging any uncovered client point moves the window.
                                    m.Result = (IntPtr)(2);
                                }
                                else
                                {
                                    m.Result = (IntPtr)(11);
                                }
                            }
                        }
                        else
                        {
                            if (clientPoint.X <= 10)
                            {
                                m.Result = (IntPtr)(16);
                            }
                            else
                            {
                                if (clientPoint.X < (Size.Width - 10))
                                {
                                    m.Result = (IntPtr)(15);
                                }
                                else
                                {
                                    m.Result = (IntPtr)(17);
                                }
                            }
                        }
                    }
                }
                // Returning here keeps base.WndProc from running a second time and overwriting the
                // result set above.
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Event for the cancel button -> Close the selection form
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event EventArgs</param>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Hide keeps the form and its public properties alive for the caller. The DialogResult
            // set on this button in the designer tells the caller which button ended the dialog.
            this.Hide();
        }

        /// <summary>
        /// Event for the accept button -> Close the selection form and acept the choise of paths made
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event EventArgs</param>
        private void BtnAccept_Click(object sender, EventArgs e)
        {
            // Accept can only be clicked when CheckValidConfigurationFile approved the current
            // pair, so fileConfigurationPath1 and fileConfigurationPath2 are comparable here.
            this.Hide();
        }

        /// <summary>
        /// Event when the radiobutton local file in left panel changes
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void RdbLocalConfiguration1_CheckedChanged(object sender, EventArgs e)
        {
            // Runs both when this button is checked and when it is cleared, and never reads
            // Checked. On a switch, both this and the remote handler run, and whichever runs last
            // decides the visible panel and the path.
            panelLocalConfiguration1.Show();
            panelRemoteConfiguration1.Hide();

            // Switching back to local restores the path still shown in the text box, so that
            // choice survives a trip to the remote option.
            fileConfigurationPath1 = this.txtLocalPath1.Text;

            CheckValidConfigurationFile();
        }

        /// <summary>
        /// Event when the radiobutton remote file in left panel changes
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void RdbRemoteConfiguration1_CheckedChanged(object sender, EventArgs e)
        {
            panelRemoteConfiguration1.Show();
            panelLocalConfiguration1.Hide();

            // Restores the last successful download, which stays empty until one succeeds.
            fileConfigurationPath1 = fileDownloadPath1;

            CheckValidConfigurationFile();
        }

        /// <summary>
        /// Event when the radiobutton local file in right panel changes
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void RdbLocalConfiguration2_CheckedChanged(object sender, EventArgs e)
        {
            panelLocalConfiguration2.Show();
            panelRemoteConfiguration2.Hide();
            
            // Same as the left panel: the local path comes back from the read-only text box.
            fileConfigurationPath2 = txtLocalPath2.Text;

            CheckValidConfigurationFile();
        }

        /// <summary>
        /// Event when the radiobutton remote file in right panel changes
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void RdbRemoteConfiguration2_CheckedChanged(object sender, EventArgs e)
        {
            panelRemoteConfiguration2.Show();
            panelLocalConfiguration2.Hide();

            // Restores the right panel's last successful download, empty until one succeeds.
            fileConfigurationPath2 = fileDownloadPath2;

            CheckValidConfigurationFile();
        }

        /// <summary>
        /// Event to search the local file pah to load the configuration in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void btnLocalPath1_Click(object sender, EventArgs e)
        {
            // A cancelled dialog returns an empty string. That clears the previous choice and
            // disables Accept.
            fileConfigurationPath1 = GetConfigurationFilePath();

            txtLocalPath1.Text = fileConfigurationPath1;

            CheckValidConfigurationFile();
        }

        /// <summary>
        /// Event to search the local file pah to load the configuration in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void btnLocalPath2_Click(object sender, EventArgs e)
        {
            // As on the left, cancelling clears the right path and disables Accept.
            fileConfigurationPath2 = GetConfigurationFilePath();

            txtLocalPath2.Text = fileConfigurationPath2;

            CheckValidConfigurationFile();
        }

        /// <summary>
        /// Event to select the path to store the downloaded file in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void btnRemotePath1_Click(object sender, EventArgs e)
        {
            txtRemotePath1.Text = GetDonwloadFolderPath();
        }

        /// <summary>
        /// Event to select the path to store the downloaded file in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void btnRemotePath2_Click(object sender, EventArgs e)
        {
            // Cancelling returns empty and clears the folder, which txtRemotePath2_Validating then
            // reports as required.
            txtRemotePath2.Text = GetDonwloadFolderPath();
        }

        /// <summary>
        /// Event to download the configuration file from the sftp ip in the left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void btnRemoteDownload1_Click(object sender, EventArgs e)
        {
            Panel sourcePanel = panelRemoteConfiguration1;
            ErrorProvider sourceError = errorProviderDownload1;

            if (ValidateConnectionFields(sourcePanel, sourceError) == true)
            {
                string fileType = cmbRemote1.SelectedItem.ToString();
                string ipremote = this.ipacRemote1.Text;
                int port = int.Parse(this.portUpDown1.Value.ToString());
                string user = txtUserRemote1.Text;
                string password = txtPasswordRemote1.Text;
                string localPath = txtRemotePath1.Text;
                RichTextBox rtbDownloadInfo = rtbInformationRemote1;

                string downloadedFile = DownloadRemoteFile(fileType, ipremote, port, user, password, localPath, rtbDownloadInfo);

                if (!string.IsNullOrEmpty(downloadedFile))
                {
                    fileConfigurationPath1 = downloadedFile;
                    fileDownloadPath1 = downloadedFile;

                    CheckValidConfigurationFile();
                }
            }
        }

        /// <summary>
        /// Event to download the configuration file from the sftp ip in the right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void btnRemoteDownload2_Click(object sender, EventArgs e)
        {
            Panel sourcePanel = panelRemoteConfiguration2;
            ErrorProvider sourceError = errorProviderDownload2;

            // The download runs only when every field in the panel passed its Validating check.
            if (ValidateConnectionFields(sourcePanel, sourceError) == true)
            {
                // The combo is a DropDownList filled in the constructor with index 0 selected, so
                // an item is always selected here.
                string fileType = cmbRemote2.SelectedItem.ToString();
                string ipremote = this.ipacRemote2.Text;
                // Parse needs the text of Value to be a whole number; a value such as 22.5 would
                // throw.
                int port = int.Parse(this.portUpDown2.Value.ToString());
                string user = txtUserRemote2.Text;
                string password = txtPasswordRemote2.Text;
                string localPath = txtRemotePath2.Text;
                RichTextBox rtbDownloadInfo = rtbInformationRemote2;

                string downloadedFile = DownloadRemoteFile(fileType, ipremote, port, user, password, localPath, rtbDownloadInfo);

                // A failed download returns empty, so the previous file and the Accept state are
                // kept.
                if (!string.IsNullOrEmpty(downloadedFile))
                {
                    fileConfigurationPath2 = downloadedFile;
                    fileDownloadPath2 = downloadedFile;

                    CheckValidConfigurationFile();
                }
            }
        }

        /// <summary>
        /// Event to check the file type selected in left panel for FTP
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void cmbRemote1_Validating(object sender, CancelEventArgs e)
        {
            if (this.cmbRemote1.SelectedIndex == -1)
            {
                this.errorProviderDownload1.SetError(cmbRemote1, "Required");
            }
            else
            {
                this.errorProviderDownload1.SetError(cmbRemote1, "");
            }
        }

        /// <summary>
        /// Event to check the ip direction of the ftp server in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void ipacRemote1_Validating(object sender, CancelEventArgs e)
        {
            if ("...".Equals(this.ipacRemote1.Text) || "{0.0.0.0}".Equals(this.ipacRemote1.ToString()))
            {
                errorProviderDownload1.SetError(this.ipacRemote1, "Required");
            }
            else
            {
                errorProviderDownload1.SetError(this.ipacRemote1, "");
            }
        }

        /// <summary>
        /// Event to check the port number of the ftp server in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void portUpDown1_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(this.portUpDown1.Text))
            {
                errorProviderDownload1.SetError(portUpDown1, "Required");
            }
            else
            {
                errorProviderDownload1.SetError(portUpDown1, "");
            }
        }

        /// <summary>
        /// Event to check the user of the ftp server in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void txtUserRemote1_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtUserRemote1.Text))
            {
                errorProviderDownload1.SetError(this.txtUserRemote1, "Required");
            }
            else
            {
                errorProviderDownload1.SetError(this.txtUserRemote1, "");
            }
        }

        /// <summary>
        /// Event to check the password of the ftp server in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void txtPasswordRemote1_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtPasswordRemote1.Text))
            {
                errorProviderDownload1.SetError(this.txtPasswordRemote1, "Required");
            }
            else
            {
                errorProviderDownload1.SetError(this.txtPasswordRemote1, "");
            }
        }

        /// <summary>
        /// Event to check if the path where the file is going to be downloaded in left panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void txtRemotePath1_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtRemotePath1.Text))
            {
                errorProviderDownload1.SetError(this.txtRemotePath1, "Required");
            }
            else
            {
                errorProviderDownload1.SetError(this.txtRemotePath1, "");
            }
        }

        /// <summary>
        /// Event to check the file type selected in right panel for FTP
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void cmbRemote2_Validating(object sender, CancelEventArgs e)
        {
            if (this.cmbRemote2.SelectedIndex == -1)
            {
                this.errorProviderDownload2.SetError(cmbRemote2, "Required");
            }
            else
            {
                this.errorProviderDownload2.SetError(cmbRemote2, "");
            }
        }

        /// <summary>
        /// Event to check the ip direction of the ftp server in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void ipacRemote2_Validating(object sender, CancelEventArgs e)
        {
            // "..." is the Text the designer gives the empty address control, so an untouched
            // field counts as missing.
            if ("...".Equals(this.ipacRemote2.Text) || "{0.0.0.0}".Equals(this.ipacRemote2.ToString()))
            {
                errorProviderDownload2.SetError(this.ipacRemote2, "Required");
            }
            else
            {
                errorProviderDownload2.SetError(this.ipacRemote2, "");
            }
        }

        /// <summary>
        /// Event to check the port number of the ftp server in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void portUpDown2_Validating(object sender, CancelEventArgs e)
        {
            // Text becomes empty when the user clears the box, even though Value still holds the
            // last number.
            if (string.IsNullOrEmpty(this.portUpDown2.Text))
            {
                errorProviderDownload2.SetError(portUpDown2, "Required");
            }
            else
            {
                errorProviderDownload2.SetError(portUpDown2, "");
            }
        }

        /// <summary>
        /// Event to check the user of the ftp server in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void txtUserRemote2_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtUserRemote2.Text))
            {
                errorProviderDownload2.SetError(this.txtUserRemote2, "Required");
            }
            else
            {
                errorProviderDownload2.SetError(this.txtUserRemote2, "");
            }
        }

        /// <summary>
        /// Event to check the password of the ftp server in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void txtPasswordRemote2_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtPasswordRemote2.Text))
            {
                errorProviderDownload2.SetError(this.txtPasswordRemote2, "Required");
            }
            else
            {
                errorProviderDownload2.SetError(this.txtPasswordRemote2, "");
            }
        }

        /// <summary>
        /// Event to check if the path where the file is going to be downloaded in right panel
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">CancelEventArgs e</param>
        private void txtRemotePath2_Validating(object sender, CancelEventArgs e)
        {
            // The box is read-only and filled only by btnRemotePath2, so this fails until a folder
            // has been picked.
            if (string.IsNullOrEmpty(this.txtRemotePath2.Text))
            {
                errorProviderDownload2.SetError(this.txtRemotePath2, "Required");
            }
            else
            {
                errorProviderDownload2.SetError(this.txtRemotePath2, "");
            }
        }

        /// <summary>
        /// Event when the checkbox of the zividentifiers changes it state
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void chkbxCYMEMEXIdentifiers_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the picture box image in step with the check box, whose state
            // cymemexIdentifiers reports.
            if (false == chkbxCYMEMEXIdentifiers.Checked)
            {
                picBoxCheckmark.Image = Properties.Resources._unchecked;

                cymemexIdentifiers = chkbxCYMEMEXIdentifiers.Checked;
            }
            else
            {
                picBoxCheckmark.Image = Properties.Resources._checked;

                cymemexIdentifiers = chkbxCYMEMEXIdentifiers.Checked;
            }
        }

        /// <summary>
        /// Event when the checkbox image of the zividentifiers changes it state
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void picBoxCheckmark_Click(object sender, EventArgs e)
        {
            if (true == chkbxCYMEMEXIdentifiers.Checked)
            {
                picBoxCheckmark.Image = Properties.Resources._unchecked;

                // Setting Checked raises chkbxCYMEMEXIdentifiers_CheckedChanged, which sets the
                // same image and value again, so both routes end in the same state.
                chkbxCYMEMEXIdentifiers.Checked = false;

                cymemexIdentifiers = chkbxCYMEMEXIdentifiers.Checked;
            }
            else
            {
                picBoxCheckmark.Image = Properties.Resources._checked;

                chkbxCYMEMEXIdentifiers.Checked = true;

                cymemexIdentifiers = chkbxCYMEMEXIdentifiers.Checked;
            }
        }
        #endregion FORM EVENTS

        #region FORM FUNCTIONS
        /// <summary>
        /// Function to get the path of the configuration file
        /// </summary>
        /// <returns>string</returns>
        private string GetConfigurationFilePath()
        {
            string fileConfigurationPath = string.Empty;
            try
            {
                using (OpenFileDialog cmfsOpenConfigurationDialog = new OpenFileDialog())
                {
                    // The filter is pairs of display text and pattern, separated by '|'.
                    // FilterIndex is one-based, so 1 selects the first pair, which covers every
                    // supported extension.
                    cmfsOpenConfigurationDialog.Filter = CmfsDialogsFileExtensionFilter;
                    cmfsOpenConfigurationDialog.FilterIndex = 1;

                    if (DialogResult.OK == cmfsOpenConfigurationDialog.ShowDialog())
                    {
                        fileConfigurationPath = cmfsOpenConfigurationDialog.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("WarningConfFilePath"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("ErrorConfFilePath") + " - " + ex.Message);
            }

            // Empty when the dialog is cancelled or throws; callers treat empty as no file.
            return fileConfigurationPath;
        }

        /// <summary>
        /// Function to Get the path of the donwload folder
        /// </summary>
        /// <returns>string</returns>
        private string GetDonwloadFolderPath()
        {
            string remoteFolderpath = string.Empty;
            try
            {
                using (FolderBrowserDialog cmfsOpenRemoteFileDownload = new FolderBrowserDialog())
                {
                    // A whitespace-only selection is treated like a cancel, leaving the result
                    // empty.
                    if (cmfsOpenRemoteFileDownload.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(cmfsOpenRemoteFileDownload.SelectedPath))
                    {
                        remoteFolderpath = cmfsOpenRemoteFileDownload.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("WarningDownloadFolderPath"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("ErrorDownloadFolderPath") + " - " + ex.Message);
            }

            return remoteFolderpath;
        }

        /// <summary>
        /// Function to GetFileTypes
        /// </summary>
        /// <returns>object[]</returns>
        private object[] GetFileTypes()
        {
            try
            {
                // Splitting on "#$#" gives {"CID", "TCF", "DPF"}. These must equal FileTypeCID,
                // FileTypeTCF and FileTypeDPF exactly, since DownloadRemoteFile compares them with
                // case-sensitive Equals.
                string[] fileExtensions = CmfsCmbFileTypes.Split(new string[] { "#$#" }, StringSplitOptions.RemoveEmptyEntries);

                return fileExtensions;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("WarningGetFileTypes"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("ErrorGetFileTypes") + " - " + ex.Message);
                // The fallback has the same entries in the same order, so the default selection
                // stays CID.
                return new string[] { FileTypeCID, FileTypeTCF, FileTypeDPF };
            }
        }

        /// <summary>
        /// Function to validate the connection fields
        /// </summary>
        /// <returns>bool</returns>
        private bool ValidateConnectionFields(Panel sourcePanel, ErrorProvider sourceError)
        {
            bool valid = true;

            // Moving focus through each child raises Validating on the control losing it. Those
            // handlers set or clear the "Required" errors read below. Labels cannot take focus and
            // are passed over.
            foreach (Control control in sourcePanel.Controls)
            {
                control.Focus();
            }

            StringBuilder msgError = new StringBuilder();
            foreach (Control control in sourcePanel.Controls)
            {
                // ErrorProvider reports "no error" as an empty string, so any non-empty text fails
                // the whole panel. Only errors already set by the Validating handlers are seen.
                if (sourceError.GetError(control) != string.Empty)
                {
                    msgError.AppendFormat("{0}{1}", sourceError.GetError(control), Environment.NewLine);
                    valid = false;
                }
            }

            return valid;
        }

        /// <summary>
        /// Function to download the remote file
        /// </summary>
        /// <param name="fileType">string</param> 
        /// <param name="ipremote">string</param>
        /// <param name="port">int</param>
        /// <param name="user">string</param>
        /// <param name="password">string</param>
        /// <param name="localPath">string</param>
        /// <param name="rtbDownloadInfo">RichTextBox</param>
        /// <returns>string</returns>
        private string DownloadRemoteFile(string fileType, string ipremote, int port, string user, string password, string localPath, RichTextBox rtbDownloadInfo)
        {
            // Stays empty unless a file is accepted below. An empty return always means no usable
            // download, and callers test for empty before changing their paths.
            string fileConfigurationPath = string.Empty;
            try
            {                
                var sessionOptions = new SessionOptions()
                {
                    Protocol = WinSCP.Protocol.Sftp,
                    HostName = ipremote,
                    PortNumber = port,
                    UserName = user,
                    Password = password,
                    GiveUpSecurityAndAcceptAnySshHostKey = true
                };

                
                // Disposing the session closes the SFTP connection on every exit, including the
                // early returns inside the transfer branches.
                using (Session remoteSession = new Session())
                {
                    remoteSession.Open(sessionOptions);

                    rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPSession"));

                    TransferOptions transferoptions = new TransferOptions();
                    // Binary mode copies the remote bytes unchanged, with no line-ending
                    // conversion.
                    transferoptions.TransferMode = TransferMode.Binary;

                    rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPTransferOptions"));

                    if (FileTypeCID.Equals(fileType))
                    {
                        // WinSCP masks are separated by semicolons, unlike the "#$#" lists used
                        // elsewhere in this form. Only .cid, .icd and .iid files are transferred.
                        transferoptions.FileMask = FileExtensionsCIDSFTP;
                        
                        rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPFamily"));
                        
                        // The local target is the folder plus "\*", so each file keeps its remote
                        // name. False leaves the remote files in place. This folder is searched
                        // before FileTypeCID_VFamily.
                        TransferOperationResult transferResult = remoteSession.GetFiles(FileTypeCID_IRLFamily, localPath + @"\*", false, transferoptions);
                        
                        // Check throws when the result holds a failed transfer. The outer catch
                        // turns that into a logged warning and an empty return. It is called only
                        // when something was transferred, so an empty first folder moves on to
                        // FileTypeCID_VFamily.
                        if (transferResult.Transfers.Count != 0)
                        {
                            transferResult.Check();
                        }

                        // From this folder only a single file is accepted. With two or more,
                        // nothing is returned, although every one of them has already been written
                        // to localPath.
                        if (transferResult.Transfers.Count == 1)
                        {
                            CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + DateTime.Now.ToString() + "HAY UN ARCHIVO");

                            rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPFamilyFound"));

                            foreach (TransferEventArgs transfer in transferResult.Transfers)
                            {
                                // Takes the last '/' segment of the remote path as the file name.
                                // For example, "/SCL/active/bay.cid" with localPath "C:\dl" gives
                                // "C:\dl\bay.cid".
                                fileConfigurationPath = localPath + @"\" + (transfer.FileName.Split(new char[] { '/' })[transfer.FileName.Split(new char[] { '/' }).Length - 1]).Replace(@"\", @"//");

                                rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPSuccess"));

                                // The count was checked to be one, so the loop body runs once and
                                // returns that file.
                                return fileConfigurationPath;
                            }
                        }
                        else if (transferResult.Transfers.Count > 1)
                        {
                            CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + DateTime.Now.ToString() + "HAY MAS DE UN ARCHIVO");

                            rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPWarningMultipleConf"));
                            CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("SFTPWarningMultipleConf"));                            

                            return fileConfigurationPath;
                        }
                        else
                        {
                            CentralConsoleAndErrorManager.ToConsole(Environment.NewLine + DateTime.Now.ToString() + "NO HAY ARCHIVOS");

                            rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPFamily"));

                            // This is the fallback folder, reached only when the first gave no
                            // files. Here Check runs unconditionally, so any failed transfer ends
                            // in the catch below.
                            transferResult = remoteSession.GetFiles(FileTypeCID_VFamily, localPath + @"\*", false, transferoptions);

                            transferResult.Check();

                            if (transferResult.Transfers.Count != 0)
                            {
                                rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPFamilyFound"));

                                // Returns the first transferred file; a count above one is not
                                // rejected here. With no files at all, execution falls through to
                                // the empty return at the end.
                                foreach (TransferEventArgs transfer in transferResult.Transfers)
                                {
                                    fileConfigurationPath = localPath + @"\" + (transfer.FileName.Split(new char[] { '/' })[transfer.FileName.Split(new char[] { '/' }).Length - 1]).Replace(@"\", @"//");

                                    rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPSuccess"));

                                    return fileConfigurationPath;
                                }
                            }
                        }
                    }

                    if (FileTypeTCF.Equals(fileType))
                    {
                        rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPTCFNotImp"));

                        CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("SFTPTCFNotImp"));
                        return fileConfigurationPath;
                    }

                    if (FileTypeDPF.Equals(fileType))
                    {
                        rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPDPFNotImp"));

                        CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("SFTPDPFNotImp"));
                        return fileConfigurationPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Opening the session, transferring and Check all land here. The path is still
                // empty at this point, so the caller keeps its previous file.
                rtbDownloadInfo.AppendText(Environment.NewLine + DateTime.Now.ToString() + " - " + UITextLookupConverter.Traduccion("SFTPWarningDownload"));

                CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("SFTPWarningDownload"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("SFTPErrorDownload") + " - " + ex.Message);
            }

            return fileConfigurationPath;
        }

        /// <summary>
        /// Function to validate the config files and enable the accept button
        /// </summary>
        private void CheckValidConfigurationFile()
        {
            // Starts false, and each branch that proves the pair comparable sets it true. The last
            // line copies the result to Accept.
            bool validConfigurationFile = false;

            // Both sides need a path; an empty or null path on either one disables Accept.
            if (!string.IsNullOrEmpty(fileConfigurationPath1) && !string.IsNullOrEmpty(fileConfigurationPath2))
            {
                // GetExtension keeps the dot, and ToLower makes the test case-insensitive. For
                // example, "A.CID" gives ".cid", matching an entry of FileExtensionsCID.
                string fileExtension1 = Path.GetExtension(fileConfigurationPath1).ToLower();
                string fileExtension2 = Path.GetExtension(fileConfigurationPath2).ToLower();

                List<string> cidExtensions = new List<string>();
                cidExtensions = FileExtensionsCID.Split(new string[] { "#$#" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // Any mix of the three CID-family extensions is accepted, for example a .cid
                // against an .iid.
                if (cidExtensions.Contains(fileExtension1) && cidExtensions.Contains(fileExtension2))
                {
                    validConfigurationFile = true;
                }
                else if (fileExtension1 == fileExtension2)
                {
                    // Several formats share .xml, so the root element names must match.
                    // XElement.Name includes the namespace, so equal local names in different
                    // namespaces do not match.
                    if (fileExtension1 == FileExtensionsXML)
                    {
                        try
                        {
                            // Both files are read from disk on every call. A file that is missing
                            // or malformed makes the load throw, which disables Accept instead of
                            // propagating.
                            XElement xmlRoot1 = XElement.Load(fileConfigurationPath1);

                            if (xmlRoot1 != null)
                            {
                                string fileFamilyTag1 = xmlRoot1.Name.ToString();

                                XElement xmlRoot2 = XElement.Load(fileConfigurationPath2);

                                if (xmlRoot2 != null)
                                {
                                    string fileFamilyTag2 = xmlRoot2.Name.ToString();

                                    if (fileFamilyTag1 == fileFamilyTag2)
                                    {
                                        validConfigurationFile = true;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            validConfigurationFile = false;
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper(ex.Message);
                        }
                    }
                    else
                    {
                        // Any other shared extension, such as .scd with .scd, is accepted without
                        // opening the files.
                        validConfigurationFile = true;
                    }
                }
                else
                {
                    validConfigurationFile = false;
                }
            }
            else
            {
                validConfigurationFile = false;
            }

            // Accept is enabled only here and in the constructor, so every change of either path
            // must be followed by this call.
            BtnAccept.Enabled = validConfigurationFile;            
        }
        #endregion FORM FUNCTIONS
    }
}
