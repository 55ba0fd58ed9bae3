using System;
using System.Drawing;
using System.Windows.Forms;
using BellaRia.OfflineTraffic;

namespace BellaRia
{
    /// <summary>
    /// Shares of GA, military and helicopter traffic in the offline traffic, each in percent of
    /// the free gates or pads; the main window's percentage scales them all.
    /// </summary>
    public class OfflineTrafficPercentages : ProfileSettingsForm
    {
        internal NumericUpDown nudGA;
        internal NumericUpDown nudMil;
        internal NumericUpDown nudHelo;
        internal ComboBox cbHeloModel;
        internal Button bRotor;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public OfflineTrafficPercentages()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            nudGA = AddNumeric("GA (%)", profile.OfflineTrafficPercentGA, 0, 100, 0);
            nudMil = AddNumeric("Military (%)", profile.OfflineTrafficPercentMil, 0, 100, 0);
            nudHelo = AddNumeric("Helicopters (%)", profile.OfflineTrafficPercentHelo, 0, 100, 0);
            // The helicopter models' rotor editor (OfflineTraffic.AddRotorDlg) gets its button
            // here, below the helicopter share.
            AddLabel("Rotor of the helicopter model");
            int top = ReserveSpace(56) + 22;
            cbHeloModel = new ComboBox();
            cbHeloModel.DropDownStyle = ComboBoxStyle.DropDownList;
            cbHeloModel.Location = new Point(12, top);
            cbHeloModel.Width = 250;
            foreach (OfflineModel m in profile.offlineDB.helicopters)
            {
                cbHeloModel.Items.Add(m.title);
            }
            if (cbHeloModel.Items.Count > 0)
            {
                cbHeloModel.SelectedIndex = 0;
            }
            bRotor = new Button();
            bRotor.Text = "Rotor...";
            bRotor.Location = new Point(270, top - 1);
            bRotor.Click += new EventHandler(bRotor_Click);
            this.Controls.Add(cbHeloModel);
            this.Controls.Add(bRotor);
            FinishLayout("Offline traffic");
        }

        /// <summary>
        /// Opens the rotor editor for the chosen helicopter model; it shows the model in front of
        /// the user aircraft and writes the rotor shifts to the model on Apply.
        /// </summary>
        private void bRotor_Click(object sender, EventArgs e)
        {
            if (cbHeloModel.SelectedIndex < 0)
            {
                return;
            }
            using (AddRotorDlg dlg = new AddRotorDlg(profile.offlineDB.helicopters[cbHeloModel.SelectedIndex]))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Writes the percentages to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.OfflineTrafficPercentGA = (double)nudGA.Value;
            profile.OfflineTrafficPercentMil = (double)nudMil.Value;
            profile.OfflineTrafficPercentHelo = (double)nudHelo.Value;
        }
    }
}
