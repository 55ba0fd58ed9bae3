using System.Drawing;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Shown modally while the simulator is paused; MainDialog closes it when the pause ends or
    /// the simulator quits.
    /// </summary>
    public class PauseWindow : Form
    {
        private Label lbPaused;

        /// <summary>
        /// Builds the window.
        /// </summary>
        public PauseWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbPaused = new Label();
            lbPaused.Text = "The simulator is paused.";
            lbPaused.TextAlign = ContentAlignment.MiddleCenter;
            lbPaused.Dock = DockStyle.Fill;
            this.Controls.Add(lbPaused);
            this.ClientSize = new Size(260, 70);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Paused";
        }
    }
}
