/*
 * A fixed-size, centred dialog that shows one message in a white panel; its title and
 * accept-button text are translated texts looked up when it is built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ConfigComparison
{
    /// <summary>
    /// Message box of the comparison tool: the caller writes the message into panelInfo's
    /// lblInfoMessage and shows the window as a dialog, which the accept button closes.
    /// </summary>
    public class ConfigComparisonInfoWindow : Form
    {
        private Panel panelInfo;
        private Label lblInfoMessage;
        private Button btnInfoAccept;

        public ConfigComparisonInfoWindow()
        {
            InitializeComponent();

            // Set after InitializeComponent, because the accept button exists only from then on.
            this.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("LabelTitleComp");
            this.btnInfoAccept.Text = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Accept");
        }

        private void btnInfoAccept_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The button is also the AcceptButton, so Enter closes the dialog with DialogResult OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelInfo = new Panel();
            this.lblInfoMessage = new Label();
            this.btnInfoAccept = new Button();
            this.panelInfo.SuspendLayout();
            this.SuspendLayout();

            this.lblInfoMessage.AutoSize = false;
            this.lblInfoMessage.Font = new Font(ConfigComparisonMainWindow.TEXTFONT, ConfigComparisonMainWindow.TEXTSIZE);
            this.lblInfoMessage.Location = new Point(12, 12);
            this.lblInfoMessage.Name = "lblInfoMessage";
            this.lblInfoMessage.Size = new Size(376, 60);

            this.btnInfoAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnInfoAccept.DialogResult = DialogResult.OK;
            this.btnInfoAccept.Font = new Font(ConfigComparisonMainWindow.TEXTFONT, ConfigComparisonMainWindow.TEXTSIZE);
            this.btnInfoAccept.Location = new Point(313, 80);
            this.btnInfoAccept.Name = "btnInfoAccept";
            this.btnInfoAccept.Size = new Size(75, 25);
            this.btnInfoAccept.Click += new EventHandler(this.btnInfoAccept_Click);

            this.panelInfo.BackColor = Color.White;
            this.panelInfo.Controls.Add(this.lblInfoMessage);
            this.panelInfo.Controls.Add(this.btnInfoAccept);
            this.panelInfo.Dock = DockStyle.Fill;
            this.panelInfo.Name = "panelInfo";

            this.AcceptButton = this.btnInfoAccept;
            this.ClientSize = new Size(400, 117);
            this.Controls.Add(this.panelInfo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigComparisonInfoWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.panelInfo.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
