using System.Windows.Forms;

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
            FinishLayout("Offline traffic");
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
