using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.OnlineClient
{
    /// <summary>
    /// Wait window shown modeless while the RealTraffic client waits for its first data. A timer
    /// polls MainDialog._closeWaitDlg and the window closes itself once the flag is set.
    /// </summary>
    public class WaitForRealTraffic : Form
    {
        private Label lbWait;
        private Timer pollTimer;

        /// <summary>
        /// Builds the window and starts polling.
        /// </summary>
        public WaitForRealTraffic()
        {
            InitializeComponent();
            pollTimer.Start();
        }

        private void InitializeComponent()
        {
            lbWait = new Label();
            lbWait.Text = "Waiting for RealTraffic data ...";
            lbWait.TextAlign = ContentAlignment.MiddleCenter;
            lbWait.Dock = DockStyle.Fill;
            pollTimer = new Timer();
            pollTimer.Interval = 500;
            pollTimer.Tick += new EventHandler(pollTimer_Tick);
            this.Controls.Add(lbWait);
            this.ClientSize = new Size(280, 70);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "RealTraffic";
            this.FormClosed += new FormClosedEventHandler(WaitForRealTraffic_FormClosed);
        }

        private void pollTimer_Tick(object sender, EventArgs e)
        {
            if (MainDialog.Instance._closeWaitDlg)
            {
                this.Close();
            }
        }

        private void WaitForRealTraffic_FormClosed(object sender, FormClosedEventArgs e)
        {
            pollTimer.Stop();
            pollTimer.Dispose();
        }
    }
}
