using System.Drawing;
using System.Windows.Forms;

namespace ConfigComparison
{
    /// <summary>
    /// Progress window shown while the configurations are prepared, their trees built and compared.
    /// The main window writes each step's text into panel1's LabelLoadProgress and moves the bar one
    /// step with RefreshProgessBar; FinishProgessBar fills it.
    /// </summary>
    public class ConfigComparisonLoadWindow : Form
    {
        /// <summary>
        /// A full run of the main window takes seven steps: the first refresh, one per prepared file,
        /// one per built tree and one per comparison pass.
        /// </summary>
        private const int STEPS = 7;

        private Panel panel1;
        private Label LabelLoadProgress;
        private ProgressBar progressBarLoad;

        public ConfigComparisonLoadWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the bar one step (it stops at full) and repaints the window at once, because the
        /// work runs on the window's own thread.
        /// </summary>
        public void RefreshProgessBar()
        {
            if (progressBarLoad.Value < progressBarLoad.Maximum)
            {
                progressBarLoad.PerformStep();
            }
            this.Refresh();
        }

        public void FinishProgessBar()
        {
            progressBarLoad.Value = progressBarLoad.Maximum;
            this.Refresh();
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.LabelLoadProgress = new Label();
            this.progressBarLoad = new ProgressBar();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            this.LabelLoadProgress.AutoSize = false;
            this.LabelLoadProgress.Font = new Font(ConfigComparisonMainWindow.TEXTFONT, ConfigComparisonMainWindow.TEXTSIZE);
            this.LabelLoadProgress.Location = new Point(12, 12);
            this.LabelLoadProgress.Name = "LabelLoadProgress";
            this.LabelLoadProgress.Size = new Size(376, 20);

            this.progressBarLoad.Location = new Point(12, 40);
            this.progressBarLoad.Name = "progressBarLoad";
            this.progressBarLoad.Size = new Size(376, 20);
            this.progressBarLoad.Minimum = 0;
            this.progressBarLoad.Maximum = STEPS;
            this.progressBarLoad.Step = 1;

            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.LabelLoadProgress);
            this.panel1.Controls.Add(this.progressBarLoad);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Name = "panel1";

            this.ClientSize = new Size(400, 74);
            this.Controls.Add(this.panel1);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ConfigComparisonLoadWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
